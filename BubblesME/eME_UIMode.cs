/// <summary>
/// Lists thirteen UI modes, Edit through SecurityAndIT, with End as 13.
/// </summary>
public enum eME_UIMode
{
    Edit, 
    Decorate,
    Office,
    Events,
    Landscape,
    Film,
    POV,
    Comp_Edit,
    Comp_Decorate,
    School,
    Annotations,
    Safety,
    SecurityAndIT,
    End
}
