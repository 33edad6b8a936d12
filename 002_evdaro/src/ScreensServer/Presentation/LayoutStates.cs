namespace ScreensServer.Presentation
{
    /// <summary>
    /// Where a layout is in its life; the order counts: past Hiding it is gone.
    /// </summary>
    public enum LayoutStates
    {
        Created,
        Loaded,
        Shown,
        Hiding,
        Unloaded,
    }

    public partial class RenderLayout
    {
        /// <summary>
        /// Resource keys of the storyboards a layout file may define for its entry and exit.
        /// </summary>
        public const string ANIMATION_STORYBOARD_IN_NAME = "StoryboardIn";
        public const string ANIMATION_STORYBOARD_OUT_NAME = "StoryboardOut";

        /// <summary>
        /// Finished events of the layout's elements since it was last shown; sequences count them.
        /// </summary>
        internal int CountFinished;
    }
}
