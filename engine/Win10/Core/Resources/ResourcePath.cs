namespace Torrarex.Win10.Core.Resources
{
    /// <summary>
    /// Resource ids are paths: the group is the folder part, so resources of a group sit beside each other.
    /// </summary>
    public static class ResourcePath
    {
        public static string GetGroup(string id)
        {
            var index = id.Replace('\\', '/').LastIndexOf('/');
            return index < 0 ? string.Empty : id.Substring(0, index);
        }

        public static string Create(string group, string name)
        {
            return string.IsNullOrEmpty(group) ? name : group + "/" + name;
        }
    }
}
