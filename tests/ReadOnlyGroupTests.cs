using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class ReadOnlyGroupTests
    {
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(HandleRef hWnd, int idx);

        private static bool StyleDisabled(Control c)
        {
            return (GetWindowLong(new HandleRef(c, c.Handle), -16) & 0x08000000) != 0;
        }

        [Fact]
        public void ReadOnlyColoursAndDisablesTheGroupAndTurnsBack()
        {
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                box.BackColor = Color.White;
                box.ForeColor = Color.Black;
                form.Controls.Add(box);
                ReadOnlyGroup group = new ReadOnlyGroup();
                group.ReadOnlyBackColor = Color.Gray;
                group.ReadOnlyForeColor = Color.Yellow;
                group.SetIsInGroup(box, true);
                form.Show();

                group.ReadOnly = true;
                Assert.Equal(Color.Gray, box.BackColor);
                Assert.Equal(Color.Yellow, box.ForeColor);
                Assert.True(box.Enabled);
                Assert.True(StyleDisabled(box));

                group.ReadOnly = false;
                Assert.Equal(Color.White, box.BackColor);
                Assert.Equal(Color.Black, box.ForeColor);
                Assert.False(StyleDisabled(box));
            }
        }
    }
}
