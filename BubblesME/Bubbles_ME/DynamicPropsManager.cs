/*
 * Places the object at a given position and yaw, then brings its height to y = 0, either at once
 * or over GrowTime seconds through the Grow coroutine, and sends "MELoadedAndReady" afterwards in
 * both cases. SetStartPos sets State to GROW before starting Grow, whose loop runs only while
 * State stays GROW.
 */
using System.Collections;
using UnityEngine;

namespace Bubbles_ME
{
    public class DynamicPropsManager : MyMonoBehaviour
    {
        public static DynamicPropsManager Instance;
        float GrowTime = 3.0f;

        public bool ShowGrowTimes = false;
        eWallState State;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        IEnumerator Grow()
        {
            if (GrowTime <= 0.0f)
            {
                Debug.LogError("GrowTime Cannot Be 0.0f");
                yield return null;
            }

            float TotalTime = 0.0f;
            var FinalPosition = new Vector3(transform.position.x, 0, transform.position.z);

            // Each pass lerps from the current position rather than the start, so the movement
            // eases out; e.g. with GrowTime 3 and 1.5 s elapsed, t is 0.5 and halves the remaining
            // height.
            while (State == eWallState.GROW)
            {
                transform.position = Vector3.Lerp(transform.position, FinalPosition, TotalTime / GrowTime);

                yield return new WaitForEndOfFrame();
                TotalTime += Time.deltaTime;
                if (ShowGrowTimes)
                    Debug.Log($"Grow Time{Time.time}");

                // Once elapsed time passes GrowTime, y is snapped to exactly 0 and State becomes
                // IDLE, which ends the loop.
                if (TotalTime > GrowTime)
                {
                    State = eWallState.IDLE;
                    transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                }
            }

            aja.SendMessageImmediate("MELoadedAndReady");
        }

        public void SetStartPos(Vector3 pos, float rotation, bool grow = true)
        {
            Debug.Log($"SetStartPos wall data rotation: {rotation}, pos: {pos}");
            this.transform.position = pos;
            this.transform.Rotate(0, rotation, 0, Space.Self);

            if (grow)
            {
                State = eWallState.GROW;
                StartCoroutine("Grow");
            }
            else
            {
                transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                aja.SendMessageImmediate("MELoadedAndReady");
            }
        }
    }
}
