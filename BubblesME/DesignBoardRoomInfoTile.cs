using UnityEngine;

/// <summary>
/// Has no behaviour. This tile has no script logic.
/// </summary>
public class DesignBoardRoomInfoTile : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
