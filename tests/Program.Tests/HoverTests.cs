/*
 * Checks that hovering a panel puts its effect name into the game master's tooltip and switches
 * the cursor to the panel's hover texture, and that leaving the panel clears both.
 */
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // Hovering a panel of the game master's player panel: the tooltip shows its name and the cursor changes.
    [Collection("PlayerLoop")]
    public class HoverTests
    {
        [Fact]
        public void HoveringAPanelShowsItsTooltipAndTheHoverCursorUntilThePointerLeaves()
        {
            var start = new Start("TeltaBex");
            start.Wait(0.2f);
            // The panel is built bare with both components, so the hover and exit handlers below
            // are called directly on each component rather than through pointer input.
            var panel = new GameObject("forestPanel", typeof(PanelSelection), typeof(CursorController));
            panel.GetComponent<PanelSelection>().effectName = "forest";
            var cursor = panel.GetComponent<CursorController>();
            cursor.hoverMouseTexture = new Texture2D(8, 8);

            panel.GetComponent<PanelSelection>().onMouseHover();
            cursor.onMouseHoverShowClick();
            Assert.Equal("forest", start.Do("? UIDndTooltipController.dmToolTipToolbar.GetComponent(DndTooltip).tooltipText"));
            Assert.Equal(Vector3.one, UIDndTooltipController.instance.toolTipInApp.transform.localScale);
            // Assert.Same requires the cursor to hold the very texture object assigned above, not
            // merely an equal one.
            Assert.Same(cursor.hoverMouseTexture, Cursor.current);

            panel.GetComponent<PanelSelection>().onMouseExit();
            cursor.OnMouseExit();
            // Both tooltips are judged by scale: one means shown, zero means hidden, so exit must
            // zero both even though only one was shown by name.
            Assert.Equal(Vector3.zero, UIDndTooltipController.instance.dmToolTipToolbar.transform.localScale);
            Assert.Equal(Vector3.zero, UIDndTooltipController.instance.toolTipInApp.transform.localScale);
            Assert.Null(Cursor.current);
        }
    }
}
