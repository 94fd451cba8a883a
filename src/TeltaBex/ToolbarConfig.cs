/*
 * Holds toolbar width and height, with separate values for the game window.
 */
namespace TeltaBex
{
    public class ToolbarConfig
    {
        public float widthToolbar;
        public float heightToolbar;
        public float widthToolbarGameWindow;
        public float heightToolbarGameWindow;
    }
}
