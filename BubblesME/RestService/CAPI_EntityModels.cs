/*
 * Plain data classes whose public properties give the shape of JSON requests and responses, plus
 * one small async helper. Most groups follow one of three patterns: wrapper entities that pair a
 * nodeType string with typed nodeData, field-list shapes in which every field is a list of
 * single-value objects, and a resource shape (Data with attributes and relationships, related
 * resources under included). UserEntity uses Newtonsoft.Json's JsonIgnore to keep several locally
 * held values out of what is serialized. UWRAsyncExtension lets a UnityWebRequestAsyncOperation be
 * awaited directly. The classes hold no state; they are linked only by nesting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Bubbles_ME;
using Debug = UnityEngine.Debug;
using System.Net.Http;

namespace RestService
{
    /// <summary>
    /// The wrapper entities all pair a nodeType string with typed node data; nothing in these
    /// classes ties the nodeType value to the type of nodeData, so callers set both.
    /// </summary>
    public class FolderEntity
    {
        public string nodeType { get; set; }
        public FolderData nodeData { get; set; }
    }

    public class ProjectEntity
    {
        public string nodeType { get; set; }
        public ProjectData nodeData { get; set; }
    }

    public class FloorEntity
    {
        public string nodeType { get; set; }
        public FloorData nodeData { get; set; }
    }

    public class FloorPlanEntity
    {
        public string nodeType { get; set; }
        public FloorPlanData nodeData { get; set; }
    }

    public class PoleEntity
    {
        public string nodeType { get; set; }
        public PoleData nodeData { get; set; }
    }

    public class WallEntity
    {
        public string nodeType { get; set; }
        public WallData nodeData { get; set; }
    }

    public class RoomEntity
    {
        public string nodeType { get; set; }
        public RoomData nodeData { get; set; }
    }

    public class AssetEntity
    {
        public string nodeType { get; set; }
        public AssetData nodeData { get; set; }
    }

    public class SmartIconEntity
    {
        public string nodeType { get; set; }
        public SmartIconData nodeData { get; set; }
    }

    public class AssetLibraryCustomAvailability
    {
        public string libraryId { get; set; }
    }

    public class UserAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Only the uuid member is mapped; any other members of the user object in the JSON are dropped
    /// when deserializing.
    /// </summary>
    public class AuthUser
    {
        public string uuid { get; set; }
    }

    public class GetUser
    {
        public List<UserAttribute> UserAttributes { get; set; }
        public string Username { get; set; }
        public string message { get; set; }
        public AuthUser user { get; set; }
    }

    // SignIn
    public class NewDeviceMetadata
    {
        public string DeviceGroupKey { get; set; }
        public string DeviceKey { get; set; }
    }

    /// <summary>
    /// Tokens are kept as the raw strings received, and ExpiresIn as a plain integer; nothing here
    /// parses or checks them.
    /// </summary>
    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
        public int ExpiresIn { get; set; }
        public string IdToken { get; set; }
        public NewDeviceMetadata NewDeviceMetadata { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
    }

    /// <summary>
    /// With no properties, any members under ChallengeParameters are dropped on deserialization;
    /// only whether the object was present survives, as null or non-null.
    /// </summary>
    public class ChallengeParameters
    {
    }

    public class SignIn
    {
        public AuthenticationResult AuthenticationResult { get; set; }
        public ChallengeParameters ChallengeParameters { get; set; }
    }

    // SignUp
    public class CodeDeliveryDetails
    {
        public string AttributeName { get; set; }
        public string DeliveryMedium { get; set; }
        public string Destination { get; set; }
    }

    public class SignUp
    {
        public CodeDeliveryDetails CodeDeliveryDetails { get; set; }
        public bool UserConfirmed { get; set; }
        public string UserSub { get; set; }
    }

    /// <summary>
    /// Inside namespace RestService this class shadows System.String, so an unqualified String here
    /// names this wrapper while the string keyword still means System.String.
    /// </summary>
    public class String
    {
        public string value { get; set; }
    }

    public class Int
    {
        public int value { get; set; }
    }
    public class Long
    {
        public long value { get; set; }
    }

    public class Bool
    {
        public bool value { get; set; }
    }

    /// <summary>
    /// The timestamp stays a string with its format alongside it; nothing here converts it to a
    /// date.
    /// </summary>
    public class TimeStamp
    {
        public string value { get; set; }
        public string format { get; set; }
    }

    /// <summary>
    /// This class shadows System.Type for code in namespace RestService, because the namespace's
    /// own types are found before those brought in by using System.
    /// </summary>
    public class Type
    {
        public string target_id { get; set; }
        public string target_type { get; set; }
        public string target_uuid { get; set; }
    }

    public class Id
    {
        public string target_id { get; set; }
        public string target_type { get; set; }
        public string target_uuid { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Because alias and pid are typed object, Newtonsoft.Json fills them with whatever the JSON
    /// holds: null, a primitive value, or a JObject or JArray for nested data.
    /// </summary>
    public class Path
    {
        public object alias { get; set; }
        public object pid { get; set; }
        public string langcode { get; set; }
    }

    /// <summary>
    /// Every field is a list of wrapper objects, so a JSON member such as "nid": [{"value": 5}] is
    /// read as nid[0].value == 5, and an absent member leaves the list null.
    /// </summary>
    public class GroupContent
    {
        public List<Long> nid { get; set; }
        public List<String> uuid { get; set; }
        public List<Long> vid { get; set; }
        public List<String> langcode { get; set; }
        public List<Type> type { get; set; }
        public List<TimeStamp> revision_timestamp { get; set; }
        public List<Id> revision_uid { get; set; }
        public List<object> revision_log { get; set; }
        public List<Bool> status { get; set; }
        public List<Id> uid { get; set; }
        public List<String> title { get; set; }
        public List<TimeStamp> created { get; set; }
        public List<TimeStamp> changed { get; set; }
        public List<Bool> promote { get; set; }
        public List<Bool> sticky { get; set; }
        public List<Bool> default_langcode { get; set; }
        public List<Bool> revision_translation_affected { get; set; }
        public List<Id> entitygroupfield { get; set; }
        public List<Path> path { get; set; }
        public List<object> field_children { get; set; }
        public List<object> field_image { get; set; }
        public List<Long> field_parent { get; set; }
    }

    /// <summary>
    /// Relationship holders pair data with links; for a to-one link data is a single Data, while
    /// FieldChildren uses a list for to-many links.
    /// </summary>
    public class NodeTypeData
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

    public class RevisionUid
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

    public class Self
    {
        public string href { get; set; }
    }

    /// <summary>
    /// via and info reuse Self because each carries only an href; Related has the same shape but is
    /// a separate type.
    /// </summary>
    public class Links
    {
        public Self self { get; set; }
        public Related related { get; set; }
        public Self via { get; set; }
        public Self info { get; set; }
    }

    public class Meta
    {
        public Links links { get; set; }
    }

    public class Jsonapi
    {
        public string version { get; set; }
        public Meta meta { get; set; }
    }

    public class ImageUri
    {
        public string url { get; set; }
    }
    public class NodeColor
    {
        public string color { get; set; }
    }
    /// <summary>
    /// One flat attributes class serves every resource type, so members that a given JSON object
    /// lacks keep their defaults; a missing field_position_x reads as 0, the same as a stored 0.
    /// </summary>
    public class Attributes
    {
        public string display_name { get; set; }
        public int drupal_internal__uid { get; set; }
        public int server_internal__vid { get; set; }
        public string langcode { get; set; }
        public string revision_timestamp { get; set; }
        public bool status { get; set; }
        public string title { get; set; }
        public string preferred_langcode { get; set; }
        public object preferred_admin_langcode { get; set; }
        public string name { get; set; }
        public string mail { get; set; }
        public string field_first_name { get; set; }
        public string field_last_name { get; set; }
        public string field_phone_number { get; set; }
        public string timezone { get; set; }
        public string created { get; set; }
        public string changed { get; set; }
        public bool promote { get; set; }
        public bool sticky { get; set; }
        public bool revision_translation_affected { get; set; }
        public bool default_langcode { get; set; }
        public string api_key { get; set; }
        public NodeColor field_background_color { get; set; }
        public ImageUri uri { get; set; }
        public string field_linez_j { get; set; }
        /// <summary>
        /// On deserialization a JSON null for this member is skipped instead of failing to convert
        /// to float, leaving the property at 0; a float is never null, so it is always written out.
        /// </summary>
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
        public float field_scale_factor { get; set; }
        public float field_position_x { get; set; }
        public float field_position_y { get; set; }
        public float field_position_z { get; set; }
        public float field_rotation_w { get; set; }
        public float field_rotation_x { get; set; }
        public float field_rotation_y { get; set; }
        public float field_rotation_z { get; set; }
        public float field_scale_x { get; set; }
        public float field_scale_y { get; set; }
        public float field_scale_z { get; set; }
        public float field_height { get; set; }
        public string field_temp_wall_type { get; set; }
        public string field_temp_prefab_name { get; set; }
        public bool field_locked { get; set; }
        public string field_budget { get; set; }
        public string field_description { get; set; }
        public string field_notes { get; set; }
        public bool field_isarchived { get; set; }
        public string filename { get; set; }
        public bool field_isinitialized { get; set; }
    }

    public class Related
    {
        public string href { get; set; }
    }

    public class Roles
    {
        public List<object> data { get; set; }
        public Links links { get; set; }
    }

    public class Entitygroupfield
    {
        public List<object> data { get; set; }
        public Links links { get; set; }
    }

    public class UserPicture
    {
        public object data { get; set; }
        public Links links { get; set; }
    }

    public class FieldParent
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

    public class Uid
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

    /// <summary>
    /// A JSON array here is required; if the server sent a single object for one of these members,
    /// Newtonsoft.Json would throw instead of filling the list.
    /// </summary>
    public class FieldChildren
    {
        public List<Data> data { get; set; }
        public Links links { get; set; }
    }

    public class ImageMeta
    {
        /// <summary>
        /// DefaultValue only takes effect when the serializer's DefaultValueHandling setting uses
        /// it; it does not set the property, which starts out null.
        /// </summary>
        [System.ComponentModel.DefaultValue( "" )]
        public string alt { get; set; }
        [System.ComponentModel.DefaultValue( "" )]
        public string title { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>
    /// Image references carry type and id plus width and height meta, not the image bytes or a URL.
    /// </summary>
    public class AssetImage
    {
        public string type { get; set; }
        public string id { get; set; }
        public ImageMeta meta { get; set; }
    }

    public class FieldImage
    {
        public AssetImage data { get; set; }
        public Links links { get; set; }
    }

    /// <summary>
    /// To-many relationships use FieldChildren and to-one relationships use FieldParent or Uid; a
    /// relationship member whose JSON shape does not match its declared type makes deserialization
    /// throw.
    /// </summary>
    public class Relationships
    {
        public Roles roles { get; set; }
        public FieldChildren entitygroupfield { get; set; }
        public UserPicture user_picture { get; set; }
        public NodeTypeData node_type { get; set; }
        public RevisionUid revision_uid { get; set; }
        public Uid uid { get; set; }
        public FieldChildren field_children { get; set; }
        public FieldImage field_image { get; set; }
        public FieldChildren field_room_poles { get; set; }
        public FieldChildren field_connected_assets { get; set; }
        public FieldParent field_parent { get; set; }
        public FieldParent field_start { get; set; }
        public FieldParent field_end { get; set; }
        public FieldParent field_property { get; set; }
        public FieldParent field_purpose { get; set; }
        public FieldParent field_location_category { get; set; }
        public FieldParent field_room_type { get; set; }
        public FieldParent field_smart_icon_type { get; set; }
        public FieldParent field_workspace_type { get; set; }
        public Uid gid { get; set; }
        public Uid entity_id { get; set; }
        public FieldParent group { get; set; }
    }

    /// <summary>
    /// type and id together identify a resource; relationship entries point at other resources by
    /// the same pair.
    /// </summary>
    public class Data
    {
        public string type { get; set; }
        public string id { get; set; }
        public Attributes attributes { get; set; }
        public Relationships relationships { get; set; }
    }

    /// <summary>
    /// Resources sent alongside the main one go in included, where a relationship's type and id can
    /// be matched to find the full Data.
    /// </summary>
    public class NodeEntity
    {
        public Data data { get; set; }
        public List<Data> included { get; set; }
    }

    // Data response for GET mulitple entities
    public class NodeEntities
    {
        /// <summary>
        /// Lists of resources returned for multi-entity requests; both lists are null when their
        /// JSON members are absent.
        /// </summary>
        public List<Data> data { get; set; }
        public List<Data> included { get; set; }
    }

    /// <summary>
    /// Only data is mapped, so any included resources in the response are dropped.
    /// </summary>
    public class GroupNodeEntity
    {
        public Data data { get; set; }
    }

    /// <summary>
    /// Same shape as Jsonapi, kept as a separate type.
    /// </summary>
    public class JsonApiDetails
    {
        public string version { get; set; }
        public Meta meta { get; set; }
    }

    public class Source
    {
        public string pointer { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Uses the same list-of-wrappers layout as GroupContent, so each value is read as
    /// list[0].value.
    /// </summary>
    public class RegisterUser
    {
        public List<Long> uid { get; set; }
        public List<String> uuid { get; set; }
        public List<String> langcode { get; set; }
        public List<String> name { get; set; }
        public List<TimeStamp> created { get; set; }
        public List<TimeStamp> changed { get; set; }
        public List<Bool> default_langcode { get; set; }
        public List<String> api_key { get; set; }
        public List<String> given_name { get; set; }
        public List<String> family_name { get; set; }
        public List<String> display_name { get; set; }
        public List<String> customer_profiles { get; set; }
        public List<String> commerce_remote_id { get; set; }
        public List<String> user_picture { get; set; }
    }

    /// <summary>
    /// Server API specific for fetching users
    /// </summary>
    public class ServerAPIGetUser
    {
        /// <summary>
        /// Holds a single resource without an included list, so related resources are not available
        /// from this response.
        /// </summary>
        public Data data { get; set; }
        public Links links { get; set; }
    }

    /// <summary>
    /// A typed attributes object and an attributesString both exist here; nothing in this class
    /// keeps the two consistent.
    /// </summary>
    public class CAPIUser
    {
        public string id { get; set; }
        public string email { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string middle_name { get; set; }
        public string nickname { get; set; }
        public string birthdate { get; set; }
        public string profile { get; set; }
        public string address { get; set; }
        public string locale { get; set; }
        public string website { get; set; }
        public string phone_number { get; set; }
        public string gender { get; set; }
        public UserAttributes attributes { get; set; }
        public string attributesString { get; set; }
        public bool isInitialized { get; set; }
        public string imageId { get; set; }
        public ImageEntityData image { get; set; }
        /// <summary>
        /// Given as Hexadecimal value
        /// </summary>
        public string backgroundColor { get; set; }
    }

    public class UserAttributes
    {
        /// <summary>
        /// Roles is a free list of strings, with otherRole as a separate single value.
        /// </summary>
        public List<string> roles { get; set; }
        public string otherRole { get; set; }
        public string coop_project_id { get; set; }
        public string coop_floor_id { get; set; }
    }

    // User
    #region USER
    public class UserGroupMembership
    {
        /// <summary>
        /// Field-list layout again: each member is a list of wrapper objects, with references held
        /// as Id entries carrying target ids and types.
        /// </summary>
        public List<Long> id { get; set; }
        public List<String> uuid { get; set; }
        public List<String> langcode { get; set; }
        public List<Type> type { get; set; }
        public List<Id> uid { get; set; }
        public List<Id> gid { get; set; }
        public List<Id> entity_id { get; set; }
        public List<String> label { get; set; }
        public List<TimeStamp> created { get; set; }
        public List<TimeStamp> changed { get; set; }
        public List<Path> path { get; set; }
        public List<Bool> default_langcode { get; set; }
        public List<Bool> group_contact { get; set; }
        public List<Type> group_roles { get; set; }
    }

    public class CurrentUser
    {
        public string uid { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Pairs the logged-in user's uid and name with csrf_token and logout_token strings, all kept
    /// as received.
    /// </summary>
    public class UserLogin
    {
        public CurrentUser current_user { get; set; }
        public string csrf_token { get; set; }
        public string logout_token { get; set; }
    }
    #endregion
    // End of User


    [Serializable]
    public class UserEntity 
    {
        public string id { get; set; }
        /// <summary>
        /// JsonIgnore makes Newtonsoft.Json skip email both ways, so a deserialized UserEntity has
        /// a null email until code sets it, and the value is never sent.
        /// </summary>
        [JsonIgnore]
        public string email { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string phone_number { get; set; }
        public string attributesString { get; set; }
        /// <summary>
        /// This value is un-serialized so we can restore the proper workspace for a user when they switch devices without overwriting
        /// the server data when PATCHing the user entity to update other user attributes
        /// </summary>
        [JsonIgnore]
        public string CurrentWorkspaceUuId { get; set; }
        /// <summary>
        /// This value is un-serialized so we can restore the proper workspace for a user when they switch devices without overwriting
        /// the server data when PATCHing the user entity to update other user attributes
        /// </summary>
        [JsonIgnore]
        public bool FTUX { get; set; }
        /// <summary>
        /// This value is un-serialized so we can restore the proper workspace for a user when they switch devices without overwriting
        /// the server data when PATCHing the user entity to update other user attributes
        /// </summary>
        [JsonIgnore]
        public bool FTUXME { get; set; }
        /// <summary>
        /// Unlike the preference flags above, isInitialized is serialized, so sending a UserEntity
        /// does carry it.
        /// </summary>
        public bool isInitialized { get; set; }
        /// <summary>
        /// image and backgroundColor are ignored by the serializer in both directions, so they must
        /// be filled in by code after deserializing.
        /// </summary>
        [JsonIgnore]
        public ImageEntityData image { get; set; }
        [JsonIgnore]
        public string backgroundColor { get; set; }
        /// <summary>
        /// An empty or missing given_name gives "". "anna" gives "A".
        /// </summary>
        public string GetInitials()
        {
            // ToUpper without arguments uses the current culture, so the letter can come out
            // differently under some locales, for example Turkish.
            return given_name.FirstLetter().ToUpper();
        }
    }
    /// <summary>
    /// Carries the same preference values that UserEntity marks JsonIgnore, but here with no
    /// attribute, so every one of them is serialized when this object is written.
    /// </summary>
    public class UserEntityPref
    {
        public string id { get; set; }

        public string CurrentWorkspaceUuId { get; set; }

        public bool FTUX { get; set; }

        public bool FTUXME { get; set; }
        public bool isInitialized { get; set; }
    }

    /// <summary>
    /// UWR (UnityWebRequest) async extension methods with Task
    /// </summary>
    public static class UWRAsyncExtension
    {
        /// <summary>
        /// Supplying GetAwaiter as an extension is what lets code write await on a
        /// UnityWebRequestAsyncOperation.
        /// </summary>
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation uwrAsyncOperation)
        {
            var tcs = new TaskCompletionSource<UnityWebRequest>();
            // An operation that has already finished completes the task at once instead of waiting
            // on the completed event.
            if (uwrAsyncOperation.isDone)
            {
                tcs.SetResult(uwrAsyncOperation.webRequest);
            }
            else
            {
                uwrAsyncOperation.completed += (asyncOp) =>
                {
                    var uwrOp = (UnityWebRequestAsyncOperation)asyncOp;
                    // The task is only ever given a result and never faulted, so a request that
                    // failed still returns normally; awaiting code must check the request itself
                    // for errors.
                    tcs.SetResult(uwrOp.webRequest);
                };
            }

            return ((Task<UnityWebRequest>)tcs.Task).GetAwaiter();
        }
    }

    /// <summary>
    /// Holds one version string per platform; Newtonsoft.Json matches member names
    /// case-insensitively when reading, so ios and Android match JSON keys in either case.
    /// </summary>
    public class AppVersionInfo
    {
        public string ios;
        public string Android;
        public string MacOS;
        public string Windows;
    }
}
