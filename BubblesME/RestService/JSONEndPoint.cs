using Newtonsoft.Json;
using RestIntegration;
using RestSharp;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RestService
{
    /// <summary>
    /// Holds one endpoint's request description: a nested parameter tree that is rendered by hand
    /// into an indented JSON body, plus headers, cookies and query pairs for the URL.
    /// </summary>
    internal class JSONEndPoint
    {

        [JsonProperty]
        public string Name;
        [JsonProperty]
        public string Endpoint;
        [JsonProperty, HideInInspector]
        public Method Type;
        [JsonProperty]
        public List<EndPointParam> Params;
        [JsonProperty]
        public Dictionary<string, string> Headers { get; set; }
        [JsonProperty]
        public List<string> Cookies { get; set; }
        /// <summary>
        /// Has no JsonProperty attribute, so this field is filled at runtime instead of being
        /// loaded with the endpoint definition.
        /// </summary>
        public Dictionary<string, string> Queries { get; set; }

        /// <summary>
        //Get Full URL with Query attached
        /// </summary> 
        public string GetFullURL()
        {
            // With no queries the endpoint comes back exactly as it was stored. Keys and values
            // are joined as given, with no URL encoding.
            string url = Endpoint;
            if (Queries != null && Queries.Count > 0)
            {

                // The "?" goes on whenever Queries has entries, even when every value is empty, so
                // a URL can end in a bare "?".
                url += "?";
                int counter = Queries.Count;
                foreach (KeyValuePair<string, string> query in Queries)
                {
                    // The counter counts down over every entry, empty ones included. So when the
                    // last entry is empty, the previous entry keeps its "&". Example: {a=1, b=""}
                    // gives "url?a=1&".
                    counter--;

                    if (!string.IsNullOrEmpty(query.Value)) //only append queries which has non null values
                    {
                        url += query.Key + "=" + query.Value;
                        if (counter > 0)
                        {
                            url += "&";
                        }
                    }                    
                }
            }
            return url;
        }

        /// <summary>
        //Clear param's value but not the full params as we can use the same params for different purposes
        /// </summary>
        public void ClearParamValues()
        {
            if (Params == null)
            {
                return;
            }
            ClearParamList(Params);
        }

        /// <summary>
        /// Walks the whole tree depth-first and blanks every Value, while keeping names, types and
        /// nested structure so the tree can be filled again.
        /// </summary>
        private void ClearParamList(List<EndPointParam> paramList)
        {
            foreach (EndPointParam par in paramList)
            {
                par.Value = null;
                if (par.ParamsDict != null)
                {
                    ClearParamList(par.ParamsDict);
                }
                if (par.ParamsSingleItemList != null)
                {
                    ClearParamList(par.ParamsSingleItemList);
                }
                if (par.ParamsDynamicItemList != null)
                {
                    par.ParamsDynamicItemList = null; // Since we dynamically create this list this need to completely cleared rather than clearing the values of the elements
                }
            }
        }
        /// <summary>
        //Parse params list into JSONFormat
        /// </summary>
        public string Parse()
        {
            // Returns "" when Params is null or empty, so callers get an empty string rather than
            // "{}".
            return FormatParams(Params, 0);
        }
        /// <summary>
        //Parse params list into JSONFormat along with specific inital padding
        /// </summary>
        public string Parse(int initialIndent)
        {
            return FormatParams(Params, initialIndent);
        }

        /// <summary>
        //Create line which contains valid json value and key
        /// </summary>
        private string CreateKeyJSONValueLine(string Key, string Value, string padding, bool IsLastElement)
        {
            StringBuilder JSONLineBuilder = new StringBuilder();
            // Value is written raw, with no quotes or escaping, so it must already be valid JSON
            // text.
            JSONLineBuilder.Append(padding + "    \"" + Key + "\" : " + Value);
            JSONLineBuilder.Append((IsLastElement) ? "\n" : ",\n");
            return JSONLineBuilder.ToString();
        }

        /// <summary>
        //Create line which contains valid string value and key
        /// </summary>
        private string CreateKeyValueLine(string Key, string Value, string padding, bool IsLastElement)
        {
            StringBuilder JSONLineBuilder = new StringBuilder();
            // The key is written as given; the value is quoted and escaped as a JSON string.
            JSONLineBuilder.Append(padding + "    \"" + Key + "\" : " + JsonConvert.ToString(Value));
            JSONLineBuilder.Append((IsLastElement) ? "\n" : ",\n");
            return JSONLineBuilder.ToString();
        }

        /// <summary>
        //Create line which contains valid bool value and key
        /// </summary>
        private string CreateKeyValueLine(string Key, bool Value, string padding, bool IsLastElement)
        {
            StringBuilder JSONLineBuilder = new StringBuilder();
            // bool.ToString() gives "True" or "False". Lower-casing turns these into JSON
            // literals.
            JSONLineBuilder.Append(padding + "    \"" + Key + "\" : " + Value.ToString().ToLower());
            JSONLineBuilder.Append((IsLastElement) ? "\n" : ",\n");
            return JSONLineBuilder.ToString();
        }

        /// <summary>
        //Create line which contains float key value
        /// </summary>
        private string CreateKeyValueLine(string Key, float Value, string padding, bool IsLastElement)
        {
            StringBuilder JSONLineBuilder = new StringBuilder();
            // Uses the invariant culture, so the number is always written with a decimal point.
            JSONLineBuilder.Append(padding + string.Format(CultureInfo.InvariantCulture, "    \"{0}\" : {1}",Key,Value));
            JSONLineBuilder.Append((IsLastElement) ? "\n" : ",\n");
            return JSONLineBuilder.ToString();
        }

        /// <summary>
        //Create line which contains valid string value and key but in name value format
        /// </summary>
        private string CreateNameValueStructure(string Key, string Value, string padding, bool IsLastElement)
        {
            StringBuilder JSONLineBuilder = new StringBuilder();
            // Writes the fields of a {"Name": key, "Value": value} object. The surrounding braces
            // come from the caller. When this is not the last element, the output closes this
            // object and opens the next one itself, instead of ending with a comma.
            JSONLineBuilder.Append(padding + "    \"" + "Name" + "\": \"" + Key + "\",\n" + padding + "    \"" + "Value" + "\": \"" + Value + "\"\n");
            JSONLineBuilder.Append((IsLastElement) ? "" : padding + "},\n" + padding + "{\n");
            return JSONLineBuilder.ToString();
        }

        /// <summary>
        //Create line which contains list/dictionary types keys and items
        /// </summary>
        private string FormatParams(List<EndPointParam> params_, int pad)
        {
            // Returns "" for null or empty lists. Callers read "" as "nothing to emit" and leave
            // out the key.
            if (params_ == null || params_.Count <= 0)
            {
                return "";
            }

            // pad is the column where this object's braces start. Its members are indented 4 more
            // spaces by the line builders.
            string Padding = new string(' ', pad);
            StringBuilder FormattedParamss = new StringBuilder();
            bool isPrevFormatNV = false;
            for (int i = 0; i < params_.Count; i++)
            {
                bool isLastElement = (i == params_.Count - 1) ? true : false;
                // The name-value flag carries over from one sibling to the next, because the
                // trailing-comma trim needs to know how the previous line ended.
                isPrevFormatNV = ParseParam(params_[i], FormattedParamss, isLastElement, Padding, pad, 4, isPrevFormatNV); // indentLength hard coded to 4 for indentation of key:value pair inside list/dictionary
            }
            string output = "";
            // When every child is skipped, no braces are emitted at all, and the parent sees ""
            // and leaves out its own key.
            if (FormattedParamss.Length > 0)
            {
                output = Padding + "{" + "\n" + FormattedParamss.ToString() + Padding + "}";
            }

            return output;

        }

        /// <summary>
        /// Appends one param and returns whether the last line written was a name-value structure.
        /// Every line except the last ends in ",\n". When a last element writes nothing, the
        /// trailing separator of the earlier text is cut off instead.
        /// </summary>
        private bool ParseParam(EndPointParam par, StringBuilder ParsedData, bool isLastElement, string padding, int pad, int indentLength, bool isPrevFormatNV)
        {
            if (par.Type == eParamType.LIST)
            {
                if (par.ParamsSingleItemList == null)
                {
                    if (isLastElement && ParsedData.Length > 1)
                    {
                        // The previous sibling ended in ",\n". Dropping those 2 characters and
                        // adding "\n" back makes it the last line.
                        ParsedData.Remove(ParsedData.Length - 2, 2);//here 2 stands for , and \n character remove the , after the last element
                        ParsedData.Append("\n");
                    }

                    return isPrevFormatNV;
                }

                // The list's items sit two levels deeper, one for the key line and one for the
                // "[", so the offset is pad + 8.
                string formattedSubParams = FormatParams(par.ParamsSingleItemList, pad + indentLength + indentLength);
                if (!string.IsNullOrEmpty(formattedSubParams))
                {
                    ParsedData.Append(padding + "    \"" + par.Name + "\": [" + "\n");
                    ParsedData.Append(formattedSubParams + "\n");
                    ParsedData.Append(padding + "    " + ((isLastElement) ? "]" : "],") + "\n");
                }
                else if (isLastElement && ParsedData.Length > 0)
                {
                    
                    // After a name-value sibling the text ends in "},\n{\n" plus padding, which is
                    // 5 + 2*pad characters. Example: with pad 4, 13 characters are removed.
                    // Otherwise only the ",\n" is cut.
                    int charsToRemove = (isPrevFormatNV) ? 5 + 2 * pad : 2;//if the preveous formattedSub param had namevalue style then we have to remove 5 terms from current indentation plus 1 is for amount of spaces reserved for 2 , from both ends of the namevalue structurenamevalue structure is {[,]{}} 
                    ParsedData.Remove(ParsedData.Length - charsToRemove, charsToRemove); //here 2 stands for , and \n character remove the , after the last element
                    ParsedData.Append("\n");
                }

            }
            else if (par.Type == eParamType.DICTIONARY)
            {
                if (par.ParamsDict == null)
                {
                    if (isLastElement && ParsedData.Length > 1)
                    {
                        ParsedData.Remove(ParsedData.Length - 2, 2);//here 2 stands for , and \n character remove the , after the last element
                        ParsedData.Append("\n");
                    }

                    return isPrevFormatNV;
                }

                // Only one indent level is added, because the dictionary's braces start on the
                // line below the key.
                string formattedSubParams = FormatParams(par.ParamsDict, pad + indentLength);
                if (!string.IsNullOrEmpty(formattedSubParams))
                {
                    ParsedData.Append(padding + "    \"" + par.Name + "\":" + "\n");
                    ParsedData.Append(formattedSubParams);
                    // The comma goes after the closing brace from FormatParams, so the same
                    // 2-character trim still works for a later empty sibling.
                    ParsedData.Append(((isLastElement) ? "" : ",") + "\n");
                }
                else if (isLastElement && ParsedData.Length > 0)
                {
                    int charsToRemove = (isPrevFormatNV) ? 5 + 2 * pad : 2;//if the preveous formattedSub param had namevalue style then we have to remove 5 terms from current indentation plus 1 is for amount of spaces reserved for 2 , from both ends of the namevalue structureformat is {[,]{}} 
                    ParsedData.Remove(ParsedData.Length - charsToRemove, charsToRemove);//here 2 stands for , and \n character remove the , after the last element
                    ParsedData.Append("\n");
                }
            }
            else if (par.Type == eParamType.DYNAMIC_NODE_LIST)
            {
                if (par.ParamsDynamicItemList == null)
                {
                    if (isLastElement && ParsedData.Length > 1)
                    {
                        ParsedData.Remove(ParsedData.Length - 2, 2);//here 2 stands for , and \n character remove the , after the last element
                        ParsedData.Append("\n");
                    }

                    return isPrevFormatNV;
                }

                StringBuilder dynamicParams = new StringBuilder();

                //Conversion of empty objects which are in data field
                for (int i = 0; i < par.ParamsDynamicItemList.Count; i++)
                {
                    StringBuilder SB = new StringBuilder();

                    EndPointParam p = par.ParamsDynamicItemList[i];
                    // Each item is rendered as if it were a lone member. The false flag resets
                    // name-value tracking for every item.
                    ParseParam(p, SB, (i == par.ParamsDynamicItemList.Count - 1), padding, pad, indentLength, false);
                    if (SB.Length > 0)
                    {
                        // Removes the leading spaces and the key text the rendering left in front
                        // of the item's "{". This depends on the 8 + pad layout, so changing the
                        // indent widths breaks it.
                        SB.Remove(0, 8 + pad); // remove extra newlines as we are returning only one element { node }
                        dynamicParams.Append(SB);
                    }
                }

                if (dynamicParams.Length > 0)
                {                    
                    ParsedData.Append(padding + "    \"" + par.Name + "\": [" + "\n");
                    ParsedData.Append(dynamicParams.ToString());
                    ParsedData.Append(padding + "    " + ((isLastElement) ? "]" : "],") + "\n");
                }
                else if (par.Name == "data")
                {
                    ParsedData.Append(padding + "    \"" + par.Name + "\": [" + ((isLastElement) ? "]" : "],") + "\n");
                }
                else if(isLastElement && ParsedData.Length > 0)
                {
                    int charsToRemove = (isPrevFormatNV) ? 5 + 2 * pad : 2;//if the preveous formattedSub param had namevalue style then we have to remove 5 terms from current indentation plus 1 is for amount of spaces reserved for 2 , from both ends of the namevalue structureformat is {[,]{}} 
                    ParsedData.Remove(ParsedData.Length - charsToRemove, charsToRemove); //here 2 stands for , and \n character remove the , after the last element
                    ParsedData.Append("\n");
                }
            }
            else
            {
                // Empty and null values are treated alike: the key is left out, not sent as null
                // or "".
                if (string.IsNullOrEmpty(par.Value))
                {
                    if (isLastElement && ParsedData.Length > 0)
                    {                        
                        int charsToRemove = (isPrevFormatNV) ? 5 + 2 * pad : 2;//if the preveous formattedSub param had namevalue style then we have to remove 5 terms from current indentation plus 1 is for amount of spaces reserved for 2 , from both ends of the namevalue structureformat is {[,]{}} 
                        ParsedData.Remove(ParsedData.Length - charsToRemove, charsToRemove); //here 2 stands for , and \n character remove the , after the last element
                        ParsedData.Append("\n");
                    }

                }
                else
                {
                    // Only params that actually wrote output update the flag, so skipped params
                    // pass the previous state through.
                    isPrevFormatNV = par.NameValueFormat;
                    string paramKeyValueLine = "";
                    if (par.Type == eParamType.BOOL)
                    {
                        // The Parse calls throw on text that is not a valid bool or float, and
                        // culture settings affect how floats are parsed.
                        paramKeyValueLine = CreateKeyValueLine(par.Name, bool.Parse(par.Value), padding, isLastElement);
                    }
                    else if (par.Type == eParamType.FLOAT)
                    {
                        paramKeyValueLine = CreateKeyValueLine(par.Name, float.Parse(par.Value), padding, isLastElement);
                    }
                    else if (par.Type == eParamType.JSON)
                    {
                        paramKeyValueLine = CreateKeyJSONValueLine(par.Name, par.Value, padding, isLastElement);
                    }
                    else
                    {
                        paramKeyValueLine = (par.NameValueFormat) ? CreateNameValueStructure(par.Name, par.Value, padding, isLastElement) : CreateKeyValueLine(par.Name, par.Value, padding, isLastElement);
                    }

                    ParsedData.Append(paramKeyValueLine);
                }
            }

            return isPrevFormatNV;

        }
        /// <summary>
        //Parse param in simple param format
        /// </summary>
        public string ParseSimpleParams()
        {
            // Takes only the first param's SimpleParamList and ignores everything else. Params
            // must hold at least one entry, and null fields are left out of the JSON.
            return JsonConvert.SerializeObject(Params[0].SimpleParamList, 
                                                new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        //params path is the series of name seperated by , E.g. Name1,Name2,Name3
        //Parse only specific param type -> LIST/DICTIONARY
        /// <param name="paramPath">
        //Dictionary/list key name
        /// </param>
        /// <param name="initialIndent">
        //initial padding count
        /// </param>
        /// </summary> 
        public string ParseSpecificParam(string paramPath, int initialIndent)
        {
            if (string.IsNullOrEmpty(paramPath))
            {
                return "";
            }

            return ParseSpecificParam(paramPath, initialIndent, this.Params);
        }

        /// <summary>
        //Return Json string value of params path
        //Searches in each List/Dictionary type param and once the param is found, it checks if it is a list or dictionary and format it with initial padding 
        /// </summary>
        private string ParseSpecificParam(string paramPath, int initialIndent, List<EndPointParam> paramsList)
        {
            if (string.IsNullOrEmpty(paramPath))
            {
                return "";
            }

            // The path is split on commas, so names cannot contain a comma. Only the first param
            // with a matching name at each level is searched.
            List<string> paramHierarchiesList = paramPath.Split(',').ToList();
            string paramName = paramHierarchiesList[0];

            foreach (EndPointParam par in paramsList)
            {
                if (par.Name == paramName)
                {
                    //we found the param

                    //we return row Json string value
                    if (paramHierarchiesList.Count == 1)
                    {
                        // The final segment must name a container. A scalar param gives "".
                        switch (par.Type)
                        {
                            case eParamType.LIST:
                                return FormatParams(par.ParamsSingleItemList, initialIndent);
                            case eParamType.DYNAMIC_NODE_LIST:
                                return FormatParams(par.ParamsDynamicItemList, initialIndent);
                            case eParamType.DICTIONARY:
                                return FormatParams(par.ParamsDict, initialIndent);
                            default:
                                return "";
                        }
                    }
                    else
                    {
                        switch (par.Type)
                        {
                            case eParamType.LIST:
                                {
                                    // Drops the segment just matched and goes down into that
                                    // container with the rest of the path.
                                    string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                    return ParseSpecificParam(newPath, initialIndent, par.ParamsSingleItemList);
                                }
                            case eParamType.DYNAMIC_NODE_LIST:
                                {
                                    string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                    return ParseSpecificParam(newPath, initialIndent, par.ParamsDynamicItemList);
                                }
                            case eParamType.DICTIONARY:
                                {
                                    string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                    return ParseSpecificParam(newPath, initialIndent, par.ParamsDict);
                                }
                            default:
                                return "";
                        }
                    }
                }
            }

            //no param with given name
            return "";
        }

        /// <summary>
        //To set parameter value with name/hierarchy of nested keys and value to be substituted
        //Param path is the series of name seperated by ',' E.g. Name1,Name2,Name3
        /// <param name="paramHierarchy">
        //Param key name hierarchy rooted from parent param
        /// </param>
        /// <param name="value">
        //Value to replace for param key
        /// </param>
        /// </summary>
        public void SetParamValue(string paramHierarchy, string value)
        {
            if (Params == null ||
                Params.Count == 0 ||
                string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            SetParamInOrder(Params, paramHierarchy, value);
        }
        /// <summary>
        //Set value in order recurrsively
        /// </summary>
        private void SetParamInOrder(List<EndPointParam> ParamsList, string paramHierarchy, string value)
        {
            if (string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            // A missing name at any level does nothing at all, with no error.
            List<string> paramHierarchiesList = paramHierarchy.Split(',').ToList();
            string paramName = paramHierarchiesList[0];

            foreach (EndPointParam par in ParamsList)
            {
                if (par.Name == paramName)
                {
                    //we found the param
                    switch (par.Type)
                    {
                        //recurssive search
                        case eParamType.LIST:
                            {
                                // Clears any stray value on the container and goes down. The path
                                // continues inside its child list.
                                par.Value = null;//since this is dictionary type we should only set value to internal params of type LIST
                                string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                SetParamInOrder(par.ParamsSingleItemList, newPath, value);
                                return;
                            }
                        case eParamType.DICTIONARY:
                            {
                                par.Value = null;//since this is dictionary type we should only set value to internal params of type DICTIONARY
                                string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                SetParamInOrder(par.ParamsDict, newPath, value);
                                return;
                            }
                        default:
                            // A path that ends on a container sets nothing, because containers
                            // only recurse. A path that reaches a scalar early stops there and
                            // ignores the remaining segments.
                            par.Value = value;//if the current param found isnt List or dictionary type then set the value
                            return;
                    }
                }
            }

            //no param with given name
        }
        /// <summary>
        //Populate Dynamic List with node dictionary given as input
        /// <param name="paramHierarchy">
        //Param key name hierarchy rooted from parent param
        /// </param>
        /// <param name="nodeDict">
        //Node id to node type
        /// </param>
        /// </summary>
        public void SetParamDynamicNodeList(string paramHierarchy, Dictionary<string, string> nodeDict)
        {
            if (Params == null ||
                Params.Count == 0 ||
                string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            // Ids and types are paired by the dictionary's enumeration order, which gives matching
            // Keys and Values sequences. A null nodeDict throws here.
            SetParamDynamicNodeListinOrder(Params, paramHierarchy, nodeDict.Keys.ToList(), nodeDict.Values.ToList());
        }
        /// <summary>
        //Populate Dynamic List with node id List and type list
        /// <param name="paramHierarchy">
        //Param key name hierarchy rooted from parent param
        /// </param>
        /// <param name="nodeIDList">
        //Node id list
        /// </param>
        /// <param name="nodeTypeList">
        //Node type list
        /// </param>
        /// </summary>
        public void SetParamDynamicNodeList(string paramHierarchy, List<string> nodeIDList, List<string> nodeTypeList)
        {
            if (Params == null ||
                Params.Count == 0 ||
                string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            if (nodeIDList == null || nodeTypeList == null)
            {
                return;
            }

            if (nodeIDList.Count != nodeTypeList.Count)
            {
                // Items are paired by index, so unequal counts would leave ids without a type or
                // go out of range.
                Debug.LogError("Both nodeIDList and nodeTypeList should have the same count");
                return;
            }

            SetParamDynamicNodeListinOrder(Params, paramHierarchy, nodeIDList, nodeTypeList);
        }

        /// <summary>
        //Populate Dynamic List with node id List and same type for all the ids
        /// <param name="paramHierarchy">
        //Param key name hierarchy rooted from parent param
        /// </param>
        /// <param name="nodeIDList">
        //Node id list
        /// </param>
        /// <param name="nodesType">
        //Same node type
        /// </param>
        /// </summary>
        public void SetParamDynamicNodeList(string paramHierarchy, List<string> nodeIDList, string nodesType)
        {
            if (Params == null ||
                Params.Count == 0 ||
                string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            if (nodeIDList == null)
            {
                return;
            }

            // A null nodesType gives items whose "type" value is empty, and those are then left
            // out when rendered.
            List<string> nodeTypeList = Enumerable.Repeat(nodesType, nodeIDList.Count).ToList();
            SetParamDynamicNodeListinOrder(Params, paramHierarchy, nodeIDList, nodeTypeList);
        }

        /// <summary>
        //Set Params Recursively
        /// </summary>
        private void SetParamDynamicNodeListinOrder(List<EndPointParam> ParamsList, string paramHierarchy, List<string> nodeIDList, List<string> nodeTypeList)
        {
            if (string.IsNullOrEmpty(paramHierarchy))
            {
                return;
            }

            List<string> paramHierarchiesList = paramHierarchy.Split(',').ToList();
            string paramName = paramHierarchiesList[0];

            foreach (EndPointParam par in ParamsList)
            {
                if (par.Name == paramName)
                {
                    //we found the param
                    switch (par.Type)
                    {
                        //recurssive search
                        case eParamType.LIST:
                            {
                                par.Value = null;//since this is dictionary type we should only set value to internal params of type LIST
                                string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                SetParamDynamicNodeListinOrder(par.ParamsSingleItemList, newPath, nodeIDList, nodeTypeList);
                                return;
                            }
                        case eParamType.DICTIONARY:
                            {
                                par.Value = null;//since this is dictionary type we should only set value to internal params of type DICTIONARY
                                string newPath = string.Join(",", paramHierarchiesList.GetRange(1, paramHierarchiesList.Count - 1));
                                SetParamDynamicNodeListinOrder(par.ParamsDict, newPath, nodeIDList, nodeTypeList);
                                return;
                            }
                        case eParamType.DYNAMIC_NODE_LIST:
                            // Replaces any earlier items instead of adding to them. Each id
                            // becomes a dictionary {"id", "type"}, and an empty input list gives
                            // an empty but non-null list.
                            par.ParamsDynamicItemList = new List<EndPointParam>();
                            for (int i = 0; i < nodeIDList.Count; i++)
                            {
                                // The dictionary has no Name, which is why rendering removes the
                                // key prefix from each item.
                                EndPointParam nodeWorkspace = new EndPointParam() { Type = eParamType.DICTIONARY };
                                nodeWorkspace.ParamsDict = new List<EndPointParam>();
                                nodeWorkspace.ParamsDict.Add(new EndPointParam() { Type = eParamType.STRING, Name = "id", Value = nodeIDList[i] });
                                nodeWorkspace.ParamsDict.Add(new EndPointParam() { Type = eParamType.STRING, Name = "type", Value = nodeTypeList[i] });
                                par.ParamsDynamicItemList.Add(nodeWorkspace);
                            }
                            return;
                        default:
                            return;
                    }
                }
            }

            //no param with given name
        }
    }

    #region ENDPOINT_REQUEST_PARAMS
    /// <summary>
    /// List/Dictionary will have inner params of different types which are defined in this class, so that type name validation can be done
    /// </summary>
    [System.Serializable]
    public class SimpleParam
    {
        public string type { get; set; }
        public string id { get; set; }
    }

    [System.Serializable]
    public class EndPointParam
    {

        [SerializeField]
        public eParamType Type;
        public string Name;
        public string Value { get; set; }
        //Params for Dictionary
        public List<EndPointParam> ParamsDict { get; set; }
        //Params for List
        public List<EndPointParam> ParamsSingleItemList { get; set; }
        //Params for DynamicNodeList
        public List<EndPointParam> ParamsDynamicItemList { get; set; }
        /// <summary>
        /// Holds {type, id} objects that ParseSimpleParams serializes directly, bypassing the
        /// hand-written formatter.
        /// </summary>
        public List<SimpleParam> SimpleParamList { get; set; }//this is more generic type of List<EndPointParam> as its only holds two values for now and is meant to be used when param list has objects which has { type,id }
        /// <summary>
        /// Only applies to string-typed params. Bool, float and JSON params ignore it.
        /// </summary>
        public bool NameValueFormat { get; set; }//true indicates parameter should be parsed in name-value pair instead of key-value when using ToEndPointJSON's FormatParams function. Default will be set to false
    }
    #endregion
}
