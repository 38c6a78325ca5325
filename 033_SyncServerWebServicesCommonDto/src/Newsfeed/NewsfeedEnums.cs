/*
 * Enumerations for newsfeed queries: the activity categories a feed can be filtered by and the
 * fields it can be sorted by.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Server.WebServices.Common.Dto.Newsfeed
{
    /// <summary>
    /// StringEnumConverter makes Newtonsoft.Json read and write these as their EnumMember strings,
    /// such as "comment", instead of as integers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NewsfeedFilterByCategoryDto
    {
        [EnumMember(Value = "add")]
        Add,

        [EnumMember(Value = "update")]
        Update,

        [EnumMember(Value = "share")]
        Share,

        [EnumMember(Value = "delete")]
        Delete,

        [EnumMember(Value = "restore")]
        Restore,

        [EnumMember(Value = "lock")]
        Lock,

        [EnumMember(Value = "comment")]
        Comment
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum NewsfeedSortByDto
    {
        [EnumMember(Value = "date")]
        Date,

        [EnumMember(Value = "category")]
        Category,

        [EnumMember(Value = "path")]
        Path
    }
}
