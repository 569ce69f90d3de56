/*
 * Tests for a ReadOnlyGroup component. Text boxes joined with SetIsInGroup should take the group's
 * read-only colours and a natively disabled window while ReadOnly is true, then get their own look
 * back when it is false. Every form test builds its boxes through NewGroup and then checks colours
 * and the native style bit. The tests cover controls the application disabled, controls taken out
 * of the group, controls that are hidden, the change event and colours set while read-only.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class ReadOnlyGroupTests
    {
        /// <summary>
        /// Native call used only by StyleDisabled to read a window's style value from the control's
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(HandleRef hWnd, int idx);

        /// <summary>
        /// Reads the native style and tests one bit, so assertions see window-level disabling
        /// separately from Control.Enabled. Reading Handle creates the handle if it does not exist
        /// yet, and HandleRef keeps c reachable during the call.
        /// </summary>
        private static bool StyleDisabled(Control c)
        {
            return (GetWindowLong(new HandleRef(c, c.Handle), -16) & 0x08000000) != 0;
        }

        /// <summary>
        /// Each box gets white on black before joining, so its own look differs from the group's
        /// gray on yellow and a restore can be checked. The form is shown last, so handles exist
        /// before any test changes ReadOnly.
        /// </summary>
        private static ReadOnlyGroup NewGroup(Form form, params TextBox[] boxes)
        {
            ReadOnlyGroup group = new ReadOnlyGroup();
            group.ReadOnlyBackColor = Color.Gray;
            group.ReadOnlyForeColor = Color.Yellow;
            foreach (TextBox box in boxes)
            {
                box.BackColor = Color.White;
                box.ForeColor = Color.Black;
                form.Controls.Add(box);
                group.SetIsInGroup(box, true);
            }
            form.Show();
            return group;
        }

        /// <summary>
        /// A box's own look is the colours NewGroup gave it plus a native style without the
        /// disabled bit.
        /// </summary>
        private static void AssertOwnLook(TextBox box)
        {
            Assert.Equal(Color.White, box.BackColor);
            Assert.Equal(Color.Black, box.ForeColor);
            Assert.False(StyleDisabled(box));
        }

        [Fact]
        public void ReadOnlyColoursAndDisablesTheGroupAndTurnsBack()
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                ReadOnlyGroup group = NewGroup(form, box);

                group.ReadOnly = true;
                Assert.Equal(Color.Gray, box.BackColor);
                Assert.Equal(Color.Yellow, box.ForeColor);
                // Enabled still reports true while the native style is disabled.
                Assert.True(box.Enabled);
                Assert.True(StyleDisabled(box));

                group.ReadOnly = false;
                AssertOwnLook(box);
            }
        }

        [Fact]
        public void ControlDisabledByTheApplicationStaysDisabled()
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                ReadOnlyGroup group = NewGroup(form, box);
                // The application disables the box before the read-only round trip, and the box
                // must still be disabled afterwards.
                box.Enabled = false;
                group.ReadOnly = true;
                group.ReadOnly = false;
                Assert.True(StyleDisabled(box));
            }
        }

        [Fact]
        public void ControlTakenOutNoLongerFollowsTheGroup()
        {
            using (Form form = new Form())
            {
                // The boxes are taken out before read-only, taken out during read-only and added a
                // second time.
                TextBox outBefore = new TextBox(), outWhileReadOnly = new TextBox(), addedTwice = new TextBox();
                ReadOnlyGroup group = NewGroup(form, outBefore, outWhileReadOnly, addedTwice);
                group.SetIsInGroup(outBefore, false);
                group.SetIsInGroup(addedTwice, true);
                Assert.False(group.GetIsInGroup(outBefore));
                Assert.True(group.GetIsInGroup(addedTwice));

                group.ReadOnly = true;
                AssertOwnLook(outBefore);
                group.SetIsInGroup(outWhileReadOnly, false);
                AssertOwnLook(outWhileReadOnly);
                Assert.True(StyleDisabled(addedTwice));

                group.ReadOnly = false;
                AssertOwnLook(addedTwice);
            }
        }

        [Fact]
        public void HiddenControlTakesTheStateWhenShown()
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                ReadOnlyGroup group = NewGroup(form, box);
                // While hidden, the box keeps its own look; once shown, it must pick up the
                // group's state.
                box.Visible = false;
                group.ReadOnly = true;
                AssertOwnLook(box);
                box.Visible = true;
                Assert.Equal(Color.Gray, box.BackColor);
                Assert.True(StyleDisabled(box));
            }
        }

        [Fact]
        public void ReadOnlyChangedFiresOnlyOnARealChange()
        {
            // No controls are needed here. Setting false on an unset group gives 0 events, and
            // setting true twice gives only 1.
            ReadOnlyGroup group = new ReadOnlyGroup();
            int fired = 0;
            group.ReadOnlyChanged += (s, e) => fired++;
            group.ReadOnly = false;
            Assert.Equal(0, fired);
            group.ReadOnly = true;
            group.ReadOnly = true;
            Assert.Equal(1, fired);
        }

        [Fact]
        public void ColourSetWhileReadOnlyIsKept()
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                ReadOnlyGroup group = NewGroup(form, box);
                group.ReadOnly = true;
                // A colour the application sets during read-only is the one kept afterwards, and
                // ForeColor returns to black.
                box.BackColor = Color.Red;
                group.ReadOnly = false;
                Assert.Equal(Color.Red, box.BackColor);
                Assert.Equal(Color.Black, box.ForeColor);
            }
        }
    }
}
