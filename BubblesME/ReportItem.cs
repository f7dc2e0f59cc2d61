/*
 * Fills one row of a report table, tinting odd rows with OddColor and even rows white.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class ReportItem : MonoBehaviour
{
    [SerializeField] private Image Background;
    [SerializeField] private TextMeshProUGUI[] Attributes;
    [SerializeField] private Color OddColor;
    void Start()
    {
        
    }

    public void Init( Run.RunModel model , bool odd )
    {
        Background.color = odd?OddColor:Color.white;

        // Every text slot is hidden first so that slots left from an earlier use don't show stale
        // values.
        for(int i = 0 ; i < Attributes.Length ; i++ )
        {
            Attributes[i].gameObject.SetActive( false );
        }

        var type = model.typeId;
        var segLen = BasePathSegmentNodeController.GetPathLength( model.pathName );

    }

    public void Init( List<string> attributes , bool odd )
    {
        Background.color = odd ? OddColor : Color.white;

        for( int i = 0 ; i < Attributes.Length ; i++ )
        {
            Attributes[i].gameObject.SetActive( false );
        }

        // Fills slots in order; attributes may not outnumber the Attributes slots, or indexing
        // throws.
        for( int i = 0 ; i < attributes.Count ; i++)
        {
            Attributes[i].text =  attributes[i];
            Attributes[i].gameObject.SetActive( true );
        }
    }

}
