/*
 * A plain key/value pair that message metadata lists use.
 */
namespace RaldeNor.Model.Messages.Common
{
    public class MetadataEntry
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
