/*
 * xUnit tests type into NComboBox with real keystrokes sent by User.Do to a shown form. They then
 * read Text, the selection, SelectedIndex or DroppedDown. The cases cover completion from the
 * items, an exact match winning over a prefix match, refusing entries that are not in the list,
 * and clearing the index when the box is emptied. They also check the style bit added for upper
 * casing and dropping the list down during input.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class NComboBoxTests
    {
        /// <summary>Reads the style bits the box is created with, which nothing public gives.</summary>
        private class StyledComboBox : NComboBox
        {
            public int Style
            {
                // CreateParams is protected and builds the style without creating a window.
                get { return CreateParams.Style; }
            }
        }

        /// <summary>A shown form holding a focused box with these items.</summary>
        private static Form Show(NComboBox box, params string[] items)
        {
            Form form = new Form();
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(0, 0, 400, 300);
            box.Items.AddRange(items);
            form.Controls.Add(box);
            form.Show();
            // Focus is needed so the keys that xdotool sends reach this box.
            box.Focus();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void TypingCompletesFromTheItems()
        {
            NComboBox box = new NComboBox();
            using (Form form = Show(box, "apple", "apricot", "banana"))
            {
                User.Do(form, "type ap");
                Assert.Equal("apple", box.Text);
                Assert.Equal(2, box.SelectionStart);
                // Typing ap completes to the first item that starts with it. The typed part stays
                // unselected, and the completed rest, ple, is selected from index 2, so further
                // typing replaces it.
                Assert.Equal("ple", box.SelectedText);
            }
        }

        [Fact]
        public void ExactMatchWinsOverPrefixMatch()
        {
            NComboBox box = new NComboBox();
            // The items are listed with abc first, so a prefix match alone would pick abc; typing
            // ab must give the exact item ab.
            using (Form form = Show(box, "abc", "ab"))
            {
                User.Do(form, "type ab");
                Assert.Equal("ab", box.Text);
            }
        }

        [Fact]
        public void EntryNotInListIsRefusedOnlyWhenDisabled()
        {
            NComboBox box = new NComboBox();
            box.DisableEntryNotInList = true;
            using (Form form = Show(box, "apple", "banana"))
            {
                // Putting kiwi on the clipboard lets the test check that pasting is refused as
                // well as typing.
                Clipboard.SetText("kiwi");
                User.Do(form, "type x");
                User.Do(form, "key ctrl+v");
                Assert.Equal("", box.Text);

                box.DisableEntryNotInList = false;
                User.Do(form, "type x");
                // With the flag off, text that matches no item is kept.
                Assert.Equal("x", box.Text);
            }
        }

        [Fact]
        public void EmptyingTheBoxClearsTheSelectedIndex()
        {
            NComboBox box = new NComboBox();
            using (Form form = Show(box, "apple", "banana"))
            {
                // Mono clears it too once the text is gone; the box does it as the key goes down.
                int seen = 0;
                // This reads SelectedIndex while KeyDown runs, so the check is on its value at the
                // moment the key goes down.
                box.KeyDown += (s, e) => seen = box.SelectedIndex;
                box.SelectedIndex = 1;
                box.SelectAll();
                User.Do(form, "key BackSpace");
                Assert.Equal(-1, seen);
            }
        }

        [Fact]
        public void UpperCasingAddsTheStyleBit()
        {
            StyledComboBox box = new StyledComboBox();
            // The bit is off by default and on once CharacterCasing is Upper.
            Assert.Equal(0, box.Style & 0x2000);
            box.CharacterCasing = CharacterCasing.Upper;
            Assert.Equal(0x2000, box.Style & 0x2000);
        }

        [Fact]
        public void ShowDropDownDuringInputDropsTheListDown()
        {
            NComboBox box = new NComboBox();
            box.ShowDropDownDuringInput = true;
            using (Form form = Show(box, "apple", "banana"))
            {
                User.Do(form, "type b");
                // Typing b must open the list without the user dropping it down.
                Assert.True(box.DroppedDown);
            }
        }
    }
}
