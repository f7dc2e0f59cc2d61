/*
 * Lets a single touch draw connected runs of drops on a plane tagged DropPlane, snapping the ends
 * of each drop to whole x and z grid points. FixedUpdate sets an anchor when the touch passes near
 * a grid point. Each step after that, it stretches CurrentDrop from the anchor to the touch, and
 * on reaching another grid point it fixes the drop there and starts the next one from that point.
 * Every placed drop, or cylinder group with its sphere, goes into dropsAdded, which UndoDrop and
 * ClearAllDrops trim. SetDropType and SetReturnType switch the template shape and the material on
 * the template, the current drop and the palette objects.
 */
using System.Collections.Generic;
using System.Globalization;
using Bubbles_ME;
using UnityEngine;

public class DropManager : MonoBehaviour
{
    /// <summary>
    /// Cube drops use half of DropWidth as height and cylinders use all of it, and SetDropType
    /// overwrites this, so an inspector value here holds only until the first type switch.
    /// </summary>
    public float DropHeight = 0.2032f; //original height
    public float DropWidth = 0.4064f; //original width
    /// <summary>
    /// ScaleBuffer is added to the segment length on the z scale, so a centered drop reaches
    /// ScaleBuffer / 2 past each grid point; with the cube value 0.3 that is 0.15 on each end.
    /// Start and SetDropType copy it from CylScaleBuffer or CubeScaleBuffer.
    /// </summary>
    public float CylScaleBuffer = 0.15f;
    public float CubeScaleBuffer = 0.3f;
    public float ScaleBuffer;

    public bool isReturn;
    public bool isCylinder;

    public Material returnMat;
    public Material supplyMat;

    public GameObject returnSelect;
    public GameObject supplySelect;

    public GameObject cylSelect;
    public GameObject cubeSelect;

    /// <summary>
    /// CurrentPrefab is the template cloned for each new drop. CurrentDrop is the object
    /// FixedUpdate moves and scales: normally the newest clone, but the template itself right after
    /// SetDropType.
    /// </summary>
    public GameObject CurrentPrefab;
    public GameObject CurrentDrop;

    public GameObject CubeObject;
    public GameObject CylinderObject;
    public GameObject SphereObject;

    public GameObject DropsParent;
    public GameObject DeleteDropsButton;
    public GameObject CloseDropEditorButton;

    public GameObject DropsPlane;

    /// <summary>
    /// Placed drops in order of creation, each a plain drop or, for cylinders, a group object
    /// holding a sphere and a cylinder; the newest entry is normally the drop still being dragged
    /// or left hidden.
    /// </summary>
    private List<GameObject> dropsAdded = new List<GameObject>();


    // global refrences
    private TouchManager TM { get { return TouchManager.Instance; } }

    //private variables
    private bool anchorSet;
    /// <summary>
    /// Grid point where the drop being dragged starts; its x and z are whole numbers, and its y is
    /// replaced by the current hit's y when measuring.
    /// </summary>
    private Vector3 currentAnchor = Vector3.zero;

    /// <summary>
    /// Starts in cube mode with the supply material on the sphere, and clones a first drop so that
    /// touches move a clone rather than the template.
    /// </summary>
    private void Start()
    {
        CurrentPrefab = CubeObject;
        ScaleBuffer = CubeScaleBuffer;
        SphereObject.GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
        CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, DropsParent.transform);
        dropsAdded.Add(CurrentDrop);
    }

    public void Show()
    {
        DeleteDropsButton.SetActive(true);
        DropsPlane.SetActive(true);
    }

    public void Hide()
    {
        DeleteDropsButton.SetActive(false);
        DropsPlane.SetActive(false);
    }

    public void ClearAllDrops()
    {
        // The replacement is cloned before the loop, so it is not yet in dropsAdded and survives
        // the destroy pass; it is then added back hidden, leaving exactly one entry.
        CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, DropsParent.transform);


        for (int i = dropsAdded.Count - 1; i >= 0; i--)
        {
            Destroy(dropsAdded[i]);
            dropsAdded.RemoveAt(i);
        }

        dropsAdded.Add(CurrentDrop);
        CurrentDrop.SetActive(false);
    }

    public void UndoDrop()
    {
        // With fewer than two entries only the in-progress drop can remain, so nothing is removed.
        if (dropsAdded.Count < 2)
            return;

        for (int i = dropsAdded.Count - 1; i >= 0; i--)
        {
            // Walking from the newest entry, the first one that is active and is neither
            // CurrentDrop nor the group holding it gets destroyed; IsChildOf is also true for the
            // transform itself, which covers the plain cube case.
            if (dropsAdded[i].activeSelf && !CurrentDrop.transform.IsChildOf(dropsAdded[i].transform))
            {
                Destroy(dropsAdded[i]);
                dropsAdded.RemoveAt(i);
                // Setting i to 0 lets the loop's own decrement end it, so one entry is removed per
                // call.
                i = 0; //break...
            }
        }
    }

    /// <summary>
    /// The material goes on both CurrentDrop and CurrentPrefab because sharedMaterial on the
    /// template carries into every later clone; cylinder templates keep their renderer on child 0.
    /// </summary>
    public void SetReturnType(bool isR)
    {
        isReturn = isR;
        returnSelect.SetActive(isReturn);
        supplySelect.SetActive(!isReturn);
        if (isReturn)
        {
            if (isCylinder)
            {
                // A cylinder-mode CurrentDrop with no children falls back to its own renderer.
                if (CurrentDrop.transform.childCount > 0)
                {
                    CurrentDrop.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = returnMat;
                    CurrentPrefab.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = returnMat;
                }
                else
                {
                    CurrentDrop.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
                    CurrentPrefab.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
                }
            }
            else
            {
                CurrentDrop.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
                CurrentPrefab.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
            }

            // The palette objects are recolored whichever shape is chosen, so the sphere joints
            // cloned for cylinder runs match as well.
            CubeObject.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
            SphereObject.GetComponent<MeshRenderer>().sharedMaterial = returnMat;
            CylinderObject.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = returnMat;
        }
        else
        {
            if (isCylinder)
            {
                CurrentDrop.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
                CurrentPrefab.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
            }
            else
            {
                CurrentDrop.GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
                CurrentPrefab.GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
            }
            CubeObject.GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
            SphereObject.GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
            CylinderObject.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial = supplyMat;
        }
    }

    public void SetDropType(bool isC)
    {
        isCylinder = isC;
        cylSelect.SetActive(isCylinder);
        cubeSelect.SetActive(!isCylinder);
        if (isCylinder)
        {
            // With the defaults a cylinder is 0.4064 high and a cube 0.2032. CurrentDrop points at
            // the template until the next anchor clones a fresh drop.
            DropHeight = DropWidth;
            CurrentPrefab = CylinderObject;
            CurrentDrop = CylinderObject;
            ScaleBuffer = CylScaleBuffer;
        }
        else
        {
            DropHeight = DropWidth / 2;
            CurrentPrefab = CubeObject;
            CurrentDrop = CubeObject;
            ScaleBuffer = CubeScaleBuffer;
        }
    }


    private void FixedUpdate()
    {
        // Drawing runs only while exactly one touch is down; any other count hides CurrentDrop and
        // clears the anchor, so lifting the finger ends the run.
        if (Input.touchCount == 1)
        {
            //Check if clicking a particular object
            if (Physics.Raycast(TM.ViewingCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity))

            {
                // Hits on anything not tagged DropPlane are ignored.
                if(hit.collider.tag == "DropPlane")
                {
                    if(anchorSet)
                    {
                        //code to bring out Drops
                        CurrentDrop.SetActive(true);

                        int numDecimals = 0;
                        Vector3 temp = hit.point;
                        // The hit point is lowered by 0.1 before any use below, so drops and
                        // anchors sit that far below the hit surface.
                        temp.y -= 0.1f;
                        hit.point = temp;
                        CurrentDrop.transform.LookAt(hit.point);
                        // The drop is centered halfway between anchor and touch at the touch's
                        // height and stretched along its local z, which LookAt has aimed at the
                        // touch. With the cube buffer 0.3, anchor (2, 0, 3) and hit (2, 0, 5.5)
                        // give center (2, 0, 4.25) and z scale 0.3 + 2.5 = 2.8.
                        Vector3 tempAnchor = ((new Vector3(currentAnchor.x, hit.point.y, currentAnchor.z) + hit.point) / 2f);
                        CurrentDrop.transform.position = tempAnchor;
                        CurrentDrop.transform.localScale = new Vector3(DropWidth, DropHeight, ScaleBuffer + Vector3.Distance(hit.point, new Vector3(currentAnchor.x, hit.point.y, currentAnchor.z)));

                        // An axis counts as near the grid when its fraction, from the decimal
                        // point onward in the 2-decimal string, is above 0.88 or below 0.12. 3.93
                        // gives ".93" and snaps to 4. A string without "." is already whole.
                        string x = System.Math.Round(hit.point.x, 2).ToString(CultureInfo.InvariantCulture);
                        string z = System.Math.Round(hit.point.z, 2).ToString(CultureInfo.InvariantCulture);

                        if (z.Contains("."))
                        {
                            z = z.Substring(z.IndexOf('.'));
                            
                            // A hit z of -3.9 formats as "-3.9", whose ".9" parses to 0.9 and
                            // counts; 3.88 gives 0.88 and does not, because both bounds are
                            // strict.
                            if (float.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out float val) && (val > 0.88f || val < 0.12))
                            {
                                numDecimals++;
                            }
                        }
                        else
                            numDecimals++;

                        if (x.Contains("."))
                        {
                            x = x.Substring(x.IndexOf('.'));
                            
                            if (float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float val) &&(val > 0.88 || val < 0.12))
                            {
                                numDecimals++;
                            }
                        }
                        else
                            numDecimals++;

                        // Both axes must be near the grid before the drop is fixed.
                        if (numDecimals >= 2)
                        {
                            Vector3 currPoint = new Vector3(Mathf.Round(hit.point.x), hit.point.y, Mathf.Round(hit.point.z));

                            // Reaching the anchor's own grid point again does nothing, so a drop
                            // is never fixed with zero length.
                            if (currPoint.x != currentAnchor.x || currPoint.z != currentAnchor.z)
                            {
                                // The drop is refit to end exactly on the grid point, which then
                                // becomes the anchor of the next drop.
                                Vector3 anchor = ((new Vector3(currentAnchor.x, hit.point.y, currentAnchor.z) + currPoint) / 2f);
                                CurrentDrop.transform.position = anchor;
                                CurrentDrop.transform.localScale = new Vector3(DropWidth, DropHeight, ScaleBuffer + Vector3.Distance(currPoint, new Vector3(currentAnchor.x, hit.point.y, currentAnchor.z)));
                                CurrentDrop.transform.LookAt(currPoint);
                                currentAnchor = currPoint;

                                // Cylinder runs get a group holding a sphere at the new anchor
                                // plus the next cylinder, and the group rather than the cylinder
                                // goes into dropsAdded.
                                if (isCylinder)
                                {
                                    GameObject dropGroup = new GameObject();
                                    dropGroup.transform.parent = DropsParent.transform;
                                    Instantiate(SphereObject, currentAnchor, Quaternion.identity, dropGroup.transform);
                                    CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, dropGroup.transform);
                                    dropsAdded.Add(dropGroup);
                                }
                                else
                                {
                                    CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, DropsParent.transform);
                                    dropsAdded.Add(CurrentDrop);
                                }
                            }
                        }
                    }
                    else
                    {

                        // With no anchor yet, the same grid test decides whether this touch starts
                        // a run; a touch away from grid points does nothing until it passes near
                        // one.
                        int numDecimals = 0;
                        Vector3 temp = hit.point;
                        temp.y -= 0.1f;
                        hit.point = temp;

                        string x = System.Math.Round(hit.point.x, 2).ToString(CultureInfo.InvariantCulture);
                        string z = System.Math.Round(hit.point.z, 2).ToString(CultureInfo.InvariantCulture);

                        if (z.Contains("."))
                        {
                            z = z.Substring(z.IndexOf('.'));
                            
                            if (float.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out float val) && (val > 0.88f || val < 0.12))
                            {
                                numDecimals++;
                            }
                        }
                        else
                            numDecimals++;

                        if (x.Contains("."))
                        {
                            x = x.Substring(x.IndexOf('.'));
                            
                            if (float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float val) &&(val > 0.88f || val < 0.12))
                            {
                                numDecimals++;
                            }
                        }
                        else
                            numDecimals++;

                        if (numDecimals >= 2)
                        {

                            //anchor clicked

                            Vector3 anchorPoint = new Vector3(Mathf.Round(hit.point.x), hit.point.y, Mathf.Round(hit.point.z));
                            currentAnchor = anchorPoint;
                            anchorSet = true;
                            if (isCylinder)
                            {
                                GameObject dropGroup = new GameObject();
                                dropGroup.transform.parent = DropsParent.transform;
                                Instantiate(SphereObject, currentAnchor, Quaternion.identity, dropGroup.transform);
                                CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, dropGroup.transform);
                                dropsAdded.Add(dropGroup);
                            }
                            else
                            {
                                CurrentDrop = Instantiate(CurrentPrefab, CurrentPrefab.transform.position, CurrentPrefab.transform.rotation, DropsParent.transform);
                                dropsAdded.Add(CurrentDrop);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            //hide drops cause user not using it
            if(CurrentDrop != null)
                CurrentDrop.SetActive(false);
            anchorSet = false;
        }



    }
}
