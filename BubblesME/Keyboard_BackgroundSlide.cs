/*
 * Slides its own transform up when an on-screen keyboard would cover the selected input field, and
 * slides it back to a remembered origin on deselect or enable. An orientation change makes the
 * next slides finish almost at once. OnSelectInput starts a coroutine that waits for a keyboard
 * height, records the origin once, and then keeps the field's bottom above the keyboard plus a
 * 50-unit margin until the keyboard hides. OnDeselectInput starts the return. Both use Move, which
 * reads the shared duration field.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Extensions;

public class Keyboard_BackgroundSlide : MyMonoBehaviour
{
    [SerializeField] private RectTransform TargetTransform;
    private Transform BackgroundContainer;
    private Vector3 BackgroundContainer_origin;
    public bool IsOriginSet = false;
    /// <summary>
    /// Read on every frame of Move; OverrideMovementSpeed shrinks it for one second.
    /// </summary>
    private float duration = 0.4f;//total time for keyboard to animate up and down

    /// <summary>
    /// Held so StopMoving can cancel a running slide; null when no routine is running.
    /// </summary>
    private Coroutine MovementRoutine;
    private Coroutine MoveBackRoutine;

    /// <summary>
    /// Stores a name, not a reference, so MoveBack treats any selected object with the same name as
    /// the field it was following.
    /// </summary>
    private string LockedOnObject;

    private void Awake()
    {
        base.Awake();
        AddMessageListener(MoveBackImmediately, "ORIENTATION_CHANGE", "", "");
        BackgroundContainer = this.transform;
    }

    /// <summary>
    /// Takes the field by ref so the stored handle is cleared as well, and later calls see that
    /// nothing is running.
    /// </summary>
    private void StopMoving(ref Coroutine cr)
    {
        if (cr != null) 
        {
            StopCoroutine(cr);
            cr = null;
        }
    }

    private void OnDestroy()
    {
        aja.Destroy();
        base.OnDestroy();

        StopMoving(ref MovementRoutine);
        StopMoving(ref MoveBackRoutine);
    }

    private void OnEnable()
    {
        // Starts a return on enable, so a container left shifted snaps back toward its origin.
        OnDeselectInput(); 
    }

    public void OnSelectInput(Transform inputField)
    {

        // Both routines are stopped first so a return in progress cannot fight the new upward
        // slide.
        StopMoving(ref MovementRoutine);
        StopMoving(ref MoveBackRoutine);
        MovementRoutine = StartCoroutine(MoveBackgroundOnSelect(inputField));
    }

    /// <summary>
    /// Scales the rect size by lossyScale and centres it on the transform's position. For example,
    /// a 100×40 rect at scale 2 and position (300, 200) gives Rect(200, 160, 200, 80).
    /// </summary>
    private static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        return new Rect((Vector2)transform.position - (size * 0.5f), size);
    }

    /// <summary>
    /// Builds a path from the root down, such as "Canvas::Panel::Field"; a null object gives
    /// "NULL".
    /// </summary>
    public static string GetParentName(GameObject child)
    {
        if(child == null)
        {
            return "NULL";
        }

        Transform parentObj = child.transform.parent;
        if (parentObj != null)
            return GetParentName(parentObj.gameObject) + "::" + child.name;
        else
            return child.name;
    }

    private IEnumerator MoveBackgroundOnSelect(Transform input)
    {

        // When the keyboard helper reports no support, the routine ends at once and nothing moves.
        if (KeyboardHelper.IsSupported())
        {
            //wait for keyboard height;
            while (KeyboardHelper.GetKeyboardHeight(false) == 0)
            {
                yield return null;
            }

            // Only the first selection records the origin; later selections reuse it, so every
            // return goes to the same place.
            if (!IsOriginSet)
            {
                BackgroundContainer_origin = BackgroundContainer.position;
                IsOriginSet = true;
            }

            LockedOnObject = input.gameObject.name;

            RectTransform inputFieldTransform = input.GetComponent<RectTransform>();
            while (true)
            {
                // The field's world Y plus its rect's yMin (negative for a centred pivot)
                // approximates the field's bottom edge.
                Vector2 fieldBottomCenter = new Vector2(inputFieldTransform.position.x, inputFieldTransform.position.y + inputFieldTransform.rect.yMin);
                Rect keyboardRect = new Rect(0, 0, Screen.width, KeyboardHelper.GetKeyboardHeight(true) + 50);
                // With the keyboard hidden, the keyboard area drops to zero height. If a TMP input
                // field is still selected, it is deactivated and tracking stops; otherwise the
                // loop keeps running and eases the container back toward its origin.
                if (!KeyboardHelper.IsVisible())
                {
                    keyboardRect = new Rect(0, 0, Screen.width, 0);
                    GameObject go = EventSystem.current.currentSelectedGameObject;
                    if(go != null)
                    {
                        TMP_InputField inputfield = go.GetComponent<TMP_InputField>();
                        if(inputfield != null)
                        {
                            inputfield.DeactivateInputField();
                            break;
                        }
                        
                    }
                
                }
                int currOffsetY = Mathf.RoundToInt(BackgroundContainer.position.y - BackgroundContainer_origin.y);
                //We need to add the offset because the first time we set we the keyboard height hasn't been set yet and it will incorrectly set is as zero
                int offset = Mathf.RoundToInt(keyboardRect.yMax - fieldBottomCenter.y);
                //Note: The origin may not be zero
                //Say we are at 100 and we move to 200, our displacement is 100 and not 200.
                if ((offset + currOffsetY) < 0)
                {
                    // This clamp keeps the container from going below its origin. For example,
                    // with currOffsetY = 100 and offset = -150 the sum is -50, so offset becomes
                    // -100 and the container lands exactly on the origin.
                    offset = -1 * (currOffsetY);
                }
                if(offset != 0)
                {
                    // X and Z are pinned to the origin; only Y moves.
                    Vector3 startingPoint = new Vector3(BackgroundContainer_origin.x, BackgroundContainer.position.y, BackgroundContainer_origin.z);
                    Vector3 endingPoint = startingPoint;
                    endingPoint.y = BackgroundContainer.position.y + offset;
                    // Waits for the whole slide to finish before measuring the field again.
                    yield return Move(startingPoint, endingPoint, true);
                }
                yield return null;
            }
        }
    }

    public void OnDeselectInput()
    {
        // Only the return routine is restarted here; MoveBack itself stops the upward routine once
        // it decides to return.
        StopMoving(ref MoveBackRoutine);
        MoveBackRoutine = StartCoroutine(MoveBack());
    }

    private IEnumerator OverrideMovementSpeed()
    {
        // Any Move that starts in the next second ends after its first frame, because its first
        // step already passes this duration.
        duration = 0.000001f;
        yield return new WaitForSeconds(1);
        duration = 0.4f;
    }

    private void MoveBackImmediately()
    {
        // Unity's == treats a destroyed component as null, so a message that arrives after
        // destruction is ignored.
        if(this == null)
        {
            return;
        }

        // StartCoroutine cannot run on an inactive object, so inactive objects skip the speed
        // override.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(OverrideMovementSpeed());
        }
    }

    /// <summary>
    /// Signature used by the message listener; the message name and parameters are ignored.
    /// </summary>
    public void MoveBackImmediately(string messageName, params object[] eventParams)
    {
        MoveBackImmediately();
    }

    private IEnumerator MoveBack()
    {
        if (KeyboardHelper.IsSupported() && IsOriginSet)
        {
            // Checks the selection one frame later. It returns only when nothing is selected or
            // the selected object carries the followed field's name; selecting a different field
            // leaves the container in place.
            yield return null;
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem.currentSelectedGameObject == null || eventSystem.currentSelectedGameObject.name == LockedOnObject)
            {
                StopMoving(ref MovementRoutine);

                if (BackgroundContainer.position != BackgroundContainer_origin)
                {
                    Vector3 startingPoint = new Vector3(BackgroundContainer_origin.x, BackgroundContainer.position.y, BackgroundContainer_origin.z);
                    Vector3 endingPoint = startingPoint;
                    endingPoint.y = BackgroundContainer_origin.y;
                    yield return Move(startingPoint, endingPoint);
                }
            }
        }
    }

    private IEnumerator Move(Vector3 start, Vector3 end, bool doLinear = false)
    {
        // The step size is taken from the first frame's deltaTime and then reused. With deltaTime
        // 0.02 and duration 0.4, the slide takes 20 frames even if the frame rate changes during
        // it.
        float timeStepSize = Time.deltaTime;
        float timeStep = 0;
        float distance = start.y - end.y;
        while (timeStep < duration && IsOriginSet)
        {
            timeStep += timeStepSize;

            float amountMoved;
            if (doLinear)
            {
                amountMoved = timeStep / duration * distance;
            } else
            {

                // Eased curve: fast at first, then slowing. Halfway through time it has covered
                // sin(π/4) ≈ 0.707 of the distance, against 0.5 for the linear curve.
                amountMoved = Mathf.Sin(timeStep / duration * (Mathf.PI / 2)) * distance;
            }

            Vector3 newP = start;
            // distance is start minus end, so subtracting moves toward end; start 0 and end 300
            // give distance -300, and Y rises.
            newP.y = start.y - amountMoved;

            BackgroundContainer.position = newP;
            yield return null;
        }
        // Snaps to the exact end, since the last step can overshoot or stop early once IsOriginSet
        // turns false.
        BackgroundContainer.position = end;
    }

    /// <summary>
    /// Builds start and end from the origin's X and Z and the current Y, then returns the inner
    /// iterator unchanged.
    /// </summary>
    private IEnumerator Move(float endPos)
    {
        Vector3 start = new Vector3(BackgroundContainer_origin.x, BackgroundContainer.position.y, BackgroundContainer_origin.z);
        Vector3 end = start;
        end.y = endPos;
        return Move(start, end);
    }
}
