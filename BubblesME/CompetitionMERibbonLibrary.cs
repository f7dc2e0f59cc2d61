/*
 * Holds two inspector-assigned sets of library toggle objects, competition and non-competition;
 * Init does nothing with them.
 */
using DraraVel;
using DraraVel.Context;
using UnityEngine;

public class CompetitionMERibbonLibrary : MonoBehaviour
{

    [SerializeField]
    private GameObject[] NonCompetitionLibraryToggles;

    [SerializeField]
    private GameObject[] CompetitionLibraryToggles;


    public void Init()
    {
    }
}
