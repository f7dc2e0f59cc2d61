/*
 * Treats BaseNodeController assets whose ObjectType is Run as runs, each storing a TypeIdentifier
 * and a PathName property, and copies them into RunModel snapshots on demand. Query methods
 * rebuild models on each call from the node list or an id lookup, so edits to a model reach its
 * node only through UpdateRun. Selection and highlighting hand each run's path name and color to
 * the path-segment controller. Creation, selection, updates and deletion are announced through
 * BasicContext messages, and SelectedRun is the shared state the selection methods write.
 */
using FendaTo.Framework;
using DraraVel.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bubbles_ME.Wiring;

public class Run
{
    /// <summary>
    /// This is the currently selected Run.
    /// </summary>
    public static RunModel SelectedRun { get; private set; } = null;

    /// <summary>
    /// Copy of a run node's fields plus the node itself. Changing a field has no effect on the node
    /// until UpdateRun writes it back.
    /// </summary>
    public class RunModel
    {
        public string name = "";
        public string id = "";

        public string typeId = "";
        /// <summary>
        /// Parsed from the run type's hex color, and left as default(Color) when the type id does
        /// not resolve.
        /// </summary>
        public Color color;

        /// <summary>
        /// An empty value marks a run with no path assigned, and the queries treat it as
        /// unassigned.
        /// </summary>
        public string pathName = "";

        public BaseNodeController node;

        public string PrettyPathName => BasePathSegmentNodeController.GetPrettyPathName(pathName);

        //For when we need the entire RunType.
        public RunType RunType => WiringData.GetRunTypeById(typeId);

        // Compare 2 runs by their representing UID's. 
        public static bool operator ==(RunModel a, RunModel b)
        {
            // The checks use is null because == here would call this operator again. Two nulls are
            // equal and one null is not; otherwise runs match by id alone, so two snapshots of the
            // same node compare equal.
            if (a is null && b is null)
            {
                return true;
            }

            return a is not null && b is not null && a.id == b.id;
        }
        public static bool operator !=(RunModel a, RunModel b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return (object)this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Dropdown entry that shows a run's name and keeps the run, so a chosen option maps back to
    /// it.
    /// </summary>
    public class RunDropdownOption : TMPro.TMP_Dropdown.OptionData
    {
        public RunModel run;
        public RunDropdownOption(RunModel run) : base()
        {
            this.text = run.name;
            this.run = run;
        }
        /// <summary>
        /// Entry with no run behind it, labeled None by default.
        /// </summary>
        public RunDropdownOption(string name = "None"){
            text = name;
            run = null;
        }
    }

    /// <summary>
    /// Returns the first asset that matches what we're looking for. Names don't have to be unique like ID's
    /// </summary>
    /// <param name="runName"></param>
    /// <returns></returns>
    public static RunModel GetRunByName(string runName)
    {
        // Builds every run, then returns the first name match in node order, or null when none
        // matches.
        List<RunModel> runs = GetAllRuns();
        RunModel found = null;

        foreach (RunModel run in runs)
        {
            if (run.name == runName)
            {
                found = run;
                break;
            }
        }

        return found;
    }

    public static RunModel GetRunByID(string runID){
        // Returns null for an unknown id. Otherwise it builds a model as GetAllRuns does, except
        // that a missing TypeIdentifier is not replaced by an empty string.
        BaseNodeController node = BaseNodeController.GetByID(runID);
        if (node != null)
        {
            // PropertiesAccessable is switched off before any property is read, as in GetAllRuns
            // and CreateRun.
            if (node.PropertiesAccessable) node.PropertiesAccessable = false;

            RunType type = WiringData.GetRunTypeById(node.GetObjectProperty<string>("TypeIdentifier"));
            return new RunModel
            {
                name = node.BaseName,
                id = node.UniqueId,
                typeId = node.GetObjectProperty<string>("TypeIdentifier"),		
                pathName = node.GetObjectProperty<string>("PathName")??"",
                color = type != null ? ColoredStringHelper.ParseHexToColor(type.color) : default(Color),
                node = node
            };
        }

        return null;
    }

    public static List<RunModel> GetRunsByPath(string pathName)
    {
        List<RunModel> runs = new List<RunModel>();

        foreach (RunModel run in GetAllRuns())
        {
            // Matching is exact. Passing an empty string returns the unassigned runs, because
            // GetAllRuns turns a missing PathName into an empty string.
            if (run.pathName == pathName)
            {
                runs.Add(run);
            }
        }

        return runs;
    }

    public static int GetRunCountByPath(string pathName){
        return GetRunsByPath(pathName).Count;
    }

    /// <summary>
    /// This is expensive, But it's the hook that allows us to cache those BaseNodeControllers(Assets) and Collect Data from just e few properties
    /// </summary>
    /// <returns></returns>
    public static List<RunModel> GetRunsByType(string typeId = "", bool includeUnassigned = true)
    {
        var runs = new List<RunModel>();

        foreach (RunModel run in GetAllRuns())
        {
            // A null or empty typeId matches every type, and includeUnassigned false drops runs
            // with an empty path. For example, an empty typeId with includeUnassigned false
            // returns only runs placed on a path.
            if (String.IsNullOrEmpty(typeId) || run.typeId == typeId)
            {
                if (!String.IsNullOrEmpty(run.pathName) | includeUnassigned)
                {
                    runs.Add(run);
                }
            }
        }

        return runs;
    }

    public static List<RunModel> GetUnassignedRunsByType(string typeId = "")
    {
        var runs = new List<RunModel>();

        foreach (RunModel run in GetAllRuns())
        {
            if (String.IsNullOrEmpty(typeId) || run.typeId == typeId)
            {
                // Keeps only runs with no path, which are the ones GetRunsByType drops when
                // includeUnassigned is false.
                if (String.IsNullOrEmpty(run.pathName))
                {
                    runs.Add(run);
                }
            }
        }

        return runs;
    }

    public static int GetRunCount(string typeId = "", bool includeUnassigned = false)
    {
        // Defaults to counting assigned runs only, unlike GetRunsByType, whose default includes
        // unassigned ones.
        return GetRunsByType(typeId, includeUnassigned).Count;
    }

    public static int GetUnassignedRunCount(string typeId = "")
    {
        return GetUnassignedRunsByType(typeId).Count;
    }

    public static float GetLengthByType(string typeId = "")
    {
        // Unassigned runs are left out. Each remaining run adds its path's length, so two runs
        // sharing one path count that length twice.
        List<RunModel> runs = GetRunsByType(typeId, false);

        float sum = 0;
        foreach (RunModel run in runs)
        {
            sum += BasePathSegmentNodeController.GetPathLength(run.pathName);
        }

        return sum;
    }



    public static List<RunModel> GetAllRuns()
    {
        var runs = new List<RunModel>();

        foreach (BaseNodeController node in BaseNodeController.BaseNodes)
        {
            // Only nodes typed Run become models, and each call creates new model objects.
            if (node.ObjectType == "Run")
            {
                if (node.PropertiesAccessable) node.PropertiesAccessable = false;

                string typeID = node.GetObjectProperty<string>("TypeIdentifier") ?? "";

                RunType type = WiringData.GetRunTypeById(typeID);

                // A type id that does not resolve still yields a model, just with the default
                // color.
                if(type != null)
                {
                    runs.Add(new RunModel
                    {
                        name = node.BaseName,
                        id = node.UniqueId,
                        typeId = typeID,
                        pathName = node.GetObjectProperty<string>("PathName") ?? "",
                        color = ColoredStringHelper.ParseHexToColor(type.color),
                        node = node
                    });
                } else
                {
                    runs.Add(new RunModel
                    {
                        name = node.BaseName,
                        id = node.UniqueId,
                        typeId = typeID,
                        pathName = node.GetObjectProperty<string>("PathName") ?? "",
                        node = node
                    });
                }
                
            }
        }

        return runs;
    }

    public static RunModel CreateRun(string newRunName, string typeIdentifier, string pathName)
    {
        FurnishingFactory furnishingFactory = FurnishingFactory.Instance;
        GameObject NewAsset = furnishingFactory.CreateDynamicAsset("");

        // If the created asset has no BaseNodeController, no run is configured and null is
        // returned.
        if (NewAsset.TryGetComponent<BaseNodeController>(out var nodeController))
        {
            nodeController.PropertiesAccessable = false;
            nodeController.SetObjectProperty("TypeIdentifier", typeIdentifier, true);
            nodeController.ObjectType = "Run";

            nodeController.SetObjectProperty("PathName", pathName ?? "", true);

            nodeController.BaseName = newRunName;



            RunType type = WiringData.GetRunTypeById(typeIdentifier);

            RunModel newRun = new RunModel
            {
                name = nodeController.BaseName,
                id = nodeController.UniqueId,
                typeId = typeIdentifier,
                pathName = pathName ?? "",
                color = type != null ? ColoredStringHelper.ParseHexToColor(type.color) : default(Color),
                node = nodeController
            };

            // Listeners receive the new model after all of its properties are set on the node.
            BasicContext.SendMessage("RunCreated", newRun);

            return newRun;
        } else {
            return null;
        }
    }

   public static void SelectRunsByType(string runTypeID, bool select = false, bool paintRun = false){
        // Every run of the type is fetched, but only those with a path are marked and drawn.
        List<RunModel> runs = Run.GetRunsByType(runTypeID, true); 
        // All assets are unpainted first, so runs of other types lose their paint.
        BaseNodeController.UnPaintAssets();

        foreach(RunModel run in runs){
            if(!String.IsNullOrEmpty(run.pathName) && run != null){
                // Each assigned run becomes SelectedRun in turn, so the last assigned run in node
                // order stays selected. With no assigned runs, SelectedRun keeps its previous
                // value.
                Run.SelectedRun = run;
            
                if (select){// If we want to actively select the run along with Paint it white.
                    SelectCurrentRun();
                }

                if(paintRun){//Paints it the color of the Run Type.
                    BasePathSegmentNodeController.PaintPath(run.pathName, run.color);
                } else {  
                    BasePathSegmentNodeController.HighlightPath(run.pathName, run.color);
                }
            }
         }
    }

    public static void SelectRun(string runID, bool select = false, bool paintRun = false)
    {
       // Everything is unpainted first, even when the id turns out to be empty or unknown.
       BaseNodeController.UnPaintAssets();
        
        if (!String.IsNullOrEmpty(runID))
        {
            RunModel run = Run.GetRunByID(runID);

            // For an unknown id nothing is selected or sent, and SelectedRun is unchanged.
            if (run != null)
            {
                Run.SelectedRun = run;
                
                // A run without a path still becomes SelectedRun and is announced, but nothing is
                // drawn.
                if (!String.IsNullOrEmpty(run.pathName))
                {
                    if (select)
                    {// If we want to actively select the run along with Paint it white.
                        SelectCurrentRun();
                    }
                    if (paintRun)
                    {//Paints it the color of the Run Type.
                        BasePathSegmentNodeController.PaintPath(run.pathName, run.color);
                    }
                    else
                    {
                        BasePathSegmentNodeController.HighlightPath(run.pathName, run.color);
                    }
                }

                // Sent immediately, with the model as payload.
                BasicContext.SendMessageImmediate("RunSelected", run);
                return;
            }
        } else {
            // An empty id clears the selection and announces RunSelected with no payload.
            SelectedRun = null;
            BasicContext.SendMessageImmediate("RunSelected");
        }

        
    }

    //This doesn't change the current SelectedRun. 
    static void SelectCurrentRun(){
        // Acts on whatever SelectedRun holds. A null run or an empty path does nothing.
        if (Run.SelectedRun != null)
        {
            if (!String.IsNullOrEmpty(Run.SelectedRun?.pathName??""))
            {
                foreach (BasePathSegmentNodeController s in BasePathSegmentNodeController.GetSegmentsOfPath(Run.SelectedRun?.pathName))
                {
                    // Each segment is made active before selecting, and segments already selected
                    // are not selected again.
                    s.gameObject.SetActive(true);
                    if (!s.IsSelected)
                    {
                        s.SelectNode();
                    }
                }
            }
        }
    }

    public static void HighLightRun(RunModel run, bool deselectAll = true){
        RunType runType = WiringData.GetRunTypeById(run.typeId);
        // Looks the run's type up again to get its color, so the type id must resolve to a run
        // type.
        BasePathSegmentNodeController.HighlightPath(run.pathName, ColoredStringHelper.ParseHexToColor(runType.color), deselectAll);
    }

    public static void HighLightRun(string runID, bool deselectAll = true){
        if (!String.IsNullOrEmpty(runID)){
            RunModel run = Run.GetRunByID(runID);
            RunType runType = WiringData.GetRunTypeById(run.typeId);
           
            // This overload uses the color stored on the model instead of the type lookup.
            BasePathSegmentNodeController.HighlightPath(run.pathName, run.color, deselectAll);
        }
    }

    public static void UnHighlightRun(RunModel run, bool deselectAll = true){
        BasePathSegmentNodeController.UnHighlightPath(run.pathName, deselectAll);
    }

    public static void HighLightAllRuns(Color? c = null){
        foreach (RunModel run in Run.GetAllRuns())
        { 
            if(run.pathName != ""){
                RunType runType = WiringData.GetRunTypeById(run.typeId);
                // A supplied color overrides every run's type color. Without one, a type that does
                // not resolve falls back to default(Color).
                var colr = c??(runType != null ? ColoredStringHelper.ParseHexToColor(runType.color) : default(Color));
                // With deselectAll false, each path's highlight is added to the earlier ones.
                BasePathSegmentNodeController.HighlightPath(run.pathName, colr, false);
            }
        }
    }

    public static void HighlightRunByType(string typeId, bool deselectAll = true){
        // An empty typeId highlights nothing. Otherwise unassigned runs of the type are included.
        if (!string.IsNullOrEmpty(typeId)){
            var runs = Run.GetRunsByType(typeId, true);
            foreach (RunModel run in runs){
                HighLightRun(run, deselectAll);
            }
        }
    }

     public static void UnHighlightRunByType(string typeId){
        if (!string.IsNullOrEmpty(typeId)){
            var runs = Run.GetRunsByType(typeId, true);

            foreach (RunModel run in runs){
                UnHighlightRun(run, false);
            }
        }
    }
    
    public static void DeleteRun(RunModel run)
    {
        // Delete the BaseNodeController and it's corresponding UID.
        run.node.DeleteNode();

        // Listeners receive the model after DeleteNode has run on its node.
        BasicContext.SendMessageImmediate("RunDeleted", run);
    }

    public static void UpdateRun(RunModel run)
    {
        if (run != null)
        {
            BaseNodeController node = run.node;

            node.SetObjectProperty<string>("TypeIdentifier", run.typeId, true);
            node.SetObjectProperty("PathName", run.pathName ?? "", true);

            node.BaseName = run.name;
            // The id-based == lets a fresh snapshot match SelectedRun. A match is selected again
            // with the node's current selected and painted flags, which redraws its path and sends
            // RunSelected.
            if(SelectedRun == run)
            {
                SelectRun(run.id, node.IsSelected, node.Painted);
            }
            

            // RunUpdated carries both the id and the model.
            BasicContext.SendMessageImmediate("RunUpdated", run.id, run);
        }
    }

    public static void RenameRunPath(string pathName, string newName)
    {
        // An empty old path name does nothing.
        if(!String.IsNullOrEmpty(pathName))
        {
            foreach (RunModel run in GetRunsByPath(pathName))
            {
                // Runs on the old path are renamed and saved one at a time, so RunUpdated is sent
                // once per run.
                run.pathName = newName;
                UpdateRun(run);
            }
        }
    }

    public static void RemoveRunPath(RunModel run)
    {
        // Only the node property is removed. The model's pathName is left as it was and no message
        // is sent.
        run.node.RemoveObjectProperty("PathName", true);
    }

    public static void RemovePath(string PathName)
    {
        // Strips the property from every run on the named path. An empty PathName matches runs
        // that already have no path.
        foreach (RunModel run in GetAllRuns()) {
            if(run.pathName == PathName)
            {
                RemoveRunPath(run);
            }
        }
    }
}
