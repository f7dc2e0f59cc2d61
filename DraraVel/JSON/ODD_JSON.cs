/*
 * Static entry point that passes JSON text straight to ODD_JSONNode.Parse.
 */
namespace DraraVel.JSON
{
    public static class ODD_JSON
    {
        public static ODD_JSONNode Parse(string aJSON)
        {
            return ODD_JSONNode.Parse(aJSON);
        }
    }
}
