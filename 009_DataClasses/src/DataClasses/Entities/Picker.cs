/*
 * Marked Serializable so runtime serializers accept it; holds seven string fields for one picked
 * entry, each null until assigned.
 */
namespace DataClasses.Entities
{
    [System.Serializable]
    public class Picker
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string DistinguishedName { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public string ObjClass { get; set; }
    }
}
