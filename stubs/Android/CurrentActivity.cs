// Stand-in for Plugin.CurrentActivity (not served here): the head only imports its namespace.
namespace Plugin.CurrentActivity { internal class Imported { } }
