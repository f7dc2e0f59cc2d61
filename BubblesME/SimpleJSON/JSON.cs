namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Initialize JSON parsing from a JSON string.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // Delegates to JSONNode.Parse; malformed input is handled there.
            return JSONNode.Parse(aJSON);
        }

    }
}
