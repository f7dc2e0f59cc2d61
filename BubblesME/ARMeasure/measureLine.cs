
/*
 * Defines a MonoBehaviour base in which every method is an empty virtual hook. Calling any of them
 * on this class does nothing until a subclass overrides it. The only state it holds is
 * mMeasureMode, a public field that the class itself never reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using TMPro;
using DraraVel.Eventing;

namespace ARMeasure
{
    public class measureLine : MonoBehaviour
    {
        public MeasureMode mMeasureMode;

        public virtual void AddPoint(Vector3 pos)
        {
        }

        public virtual void placingWall()
        {
        }

        public virtual void placingOpening()
        {

        }

        public virtual void AddLine(Vector3 pos)
        {

        }

        public virtual void updateLine(Vector3 pos)
        {
        }

        public virtual void LockCurrentLine()
        {

        }

        public virtual void RemoveObjs()
        {

        }

        public virtual void deleteLastObj()
        {

        }

    }
}
