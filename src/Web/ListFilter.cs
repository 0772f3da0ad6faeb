public enum ListFilter : int {
    All = 0,
    Folders = 1,
    Files = 2,
}
