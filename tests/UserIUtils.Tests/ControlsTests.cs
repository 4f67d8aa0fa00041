/*
 * Tests of the custom WinForms and DevExpress controls, with each test body passed to Ui.Run.
 * Every test builds a form and shows it before driving any control. Controls are driven by typing
 * into their inner text box, by pressing keys, or by calling PerformClick on their buttons. The
 * assertions then check the values, events, shortcuts and visibility that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using UserIUtils.Forms;
using UserIUtils.GridContextMenu;
using UserIUtils.Types;
using UserIUtils.UserControls;
using Xunit;

namespace UserIUtils.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Gets the single inner TextBox of an editor. Single throws if there is none or more than
        /// one, so a change in the editor's layout fails the test here.
        /// </summary>
        private static TextBox Box(Control edit) => edit.Controls.OfType<TextBox>().Single();

        [Fact]
        public void AuthorTextEditTypesOnlyWhatItsTypeAllows()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    var digits = new AuthorTextEdit { TypeValue = TypeTextData.Digits };
                    var number = new AuthorTextEdit { TypeValue = TypeTextData.DecNumber };
                    var text = new AuthorTextEdit { TypeValue = TypeTextData.Text };
                    var lettersAndDigits = new AuthorTextEdit { TypeValue = TypeTextData.IntegerText };
                    form.Controls.AddRange(new Control[] { digits, number, text, lettersAndDigits });
                    form.Show();

                    // Digits keeps only the digits, so "1a2-3 4" becomes "1234".
                    Ui.Type(Box(digits), "1a2-3 4");
                    // The DecNumber editor drops both the minus sign and the point from this
                    // typing, so "-12.5" becomes "125".
                    Ui.Type(Box(number), "-12.5");
                    Ui.Type(Box(text), "Київ, 12-б");
                    // IntegerText keeps letters, digits and spaces but drops the comma and the
                    // hyphen, so "Київ, 12-б" becomes "Київ 12б".
                    Ui.Type(Box(lettersAndDigits), "Київ, 12-б");

                    Assert.Equal("1234", digits.Text);
                    Assert.Equal("125", number.Text);
                    Assert.Equal("Київ, 12-б", text.Text);
                    Assert.Equal("Київ 12б", lettersAndDigits.Text);
                    // What was typed is the editor's value.
                    Assert.Equal("1234", digits.EditValue);
                }
            });
        }

        [Fact]
        public void GridContextPopupMenuItemsFireOnTheirShortcutsAndMenuKeepsItsBooks()
        {
            Ui.Run(() =>
            {
                using (var form = new AuthorBaseDialogForm())
                {
                    var manager = new BarManager { Form = form };
                    var menu = new GridContextPopupMenu(manager);
                    // These counters are for the two actions that both ask for F4; only one of
                    // them can end up bound to it.
                    int edits = 0, refreshes = 0;
                    bool? previewWhenClicked = null;
                    menu.AddGridContextItem("Edit", "Редагування", MenuItemIcon.Edit, () => edits++, new ContextBarShortCut(Keys.F4));
                    menu.AddGridContextItem("Refresh", "Оновлення", MenuItemIcon.Refresh, () => refreshes++, new ContextBarShortCut(Keys.F4));
                    // A check item that starts unchecked. Its action records Checked at the moment
                    // it runs.
                    menu.AddGridContextItem("Preview", "Розширене повідомлення", false,
                        () => previewWhenClicked = ((BarCheckItem)menu["Preview"].BarRealButtonItem).Checked);
                    menu["Preview"].ItemShortcut = new BarShortcut(Keys.F9);
                    form.Show();

                    // The keys are pressed on the OK button of the dialog form, not on the menu. A
                    // sum of exactly 1 shows that F4 fired one action only.
                    Ui.Press(form.ButtonOK, Keys.F4);
                    Ui.Press(form.ButtonOK, Keys.F9);

                    Assert.Equal(1, edits + refreshes);
                    // The first item to claim a key keeps it in the book of used shortcuts.
                    Assert.Equal("Edit", menu.UsedShotCutKeys[Keys.F4]);
                    Assert.Equal("F4", menu["Edit"].ItemShortcut.DisplayString);
                    // A check item is toggled before its action runs.
                    Assert.True(previewWhenClicked);

                    // Setting the default command by a lower-case name gives back the item's own
                    // name, so the lookup ignores case. The default item is shown in bold.
                    menu.DefaultCommand = "refresh";
                    Assert.Equal("Refresh", menu.DefaultCommand);
                    Assert.True(menu["Refresh"].BarRealButtonItem.Appearance.Font.Bold);
                    // Moving the default to another item removes the bold from the previous one.
                    menu.DefaultCommand = "Edit";
                    Assert.Equal("Edit", menu.DefaultCommand);
                    Assert.False(menu["Refresh"].BarRealButtonItem.Appearance.Font.Bold);

                    bool popped = false;
                    menu.Popup += (s, e) => popped = true;
                    // The menu pops up at the form's client top-left, converted to screen
                    // coordinates, and the Popup event must fire.
                    menu.ShowPopup(form.PointToScreen(form.ClientRectangle.Location));
                    Assert.True(popped);
                    menu.HidePopup();

                    // Removing Edit also frees F4 in the book of shortcuts and leaves two links,
                    // Refresh and Preview.
                    menu.RemoveItem("Edit");
                    Assert.False(menu.Contains("Edit"));
                    Assert.False(menu.UsedShotCutKeys.ContainsKey(Keys.F4));
                    Assert.Equal(2, menu.ItemLinks.Count);
                    // Using the indexer with a name that is gone throws
                    // ArgumentOutOfRangeException.
                    Assert.Throws<ArgumentOutOfRangeException>(() => menu["Edit"]);
                    // Adding a name that already exists throws exactly Exception; Assert.Throws
                    // does not accept derived types.
                    Assert.Throws<Exception>(() => menu.AddGridContextItem("Refresh", "Ще раз", MenuItemIcon.Refresh, null));
                }
            });
        }

        [Fact]
        public void DialogClosesThroughItsButtonsWithTheChosenResult()
        {
            Ui.Run(() =>
            {
                // The same dialog is run once closing with OK and once with Cancel.
                foreach (bool ok in new[] { true, false })
                {
                    using (var form = new AuthorBaseDialogForm())
                    {
                        // The click is queued with BeginInvoke from Shown so that it runs inside
                        // the modal loop that ShowDialog has already started.
                        form.Shown += (s, e) => form.BeginInvoke(new Action(() => (ok ? form.ButtonOK : form.ButtonCancel).PerformClick()));
                        DialogResult expected = ok ? DialogResult.OK : DialogResult.Cancel;
                        Assert.Equal(expected, form.ShowDialog());
                        Assert.Equal(expected, form.DialogChoice);
                    }
                }

                // A close refused by the form (failed validation) leaves it open; closing it any
                // other way afterwards (Escape) is a cancel, not the OK clicked before.
                using (var form = new AuthorBaseDialogForm())
                {
                    var seen = new List<DialogResult>();
                    // The handler cancels only the first closing, when seen.Count is 1. This
                    // stands in for failed validation, and every later closing is allowed.
                    form.FormClosing += (s, e) =>
                    {
                        seen.Add(form.DialogResult);
                        e.Cancel = seen.Count == 1;
                    };
                    form.Show();
                    form.ButtonOK.PerformClick();
                    Assert.True(form.Visible);
                    // Escape is pressed while the form is still open, and this second closing must
                    // come with Cancel, not the OK from before.
                    Ui.Press(form.ButtonOK, Keys.Escape);
                    Assert.Equal(new[] { DialogResult.OK, DialogResult.Cancel }, seen.ToArray());
                    // Loading the form put the Ukrainian texts in place for the message boxes.
                    Assert.Equal("Так", Localizer.Active.GetLocalizedString(StringId.XtraMessageBoxYesButtonText));
                }
            });
        }

        [Fact]
        public void DirectoryEditTellsOfTypedPathAndChecksIt()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    var edit = new SelectDirectoryButtonEdit();
                    form.Controls.Add(edit);
                    form.Show();
                    var told = new List<string>();
                    // Records each path the edit reports through ChangedTextDirectory, using the
                    // event argument's property as it is named.
                    edit.ChangedTextDirectory += (s, e) => told.Add(e.Diractory);

                    Ui.Type(Box(edit.Controls.OfType<ButtonEdit>().Single()), Path.GetTempPath());

                    Assert.Equal(Path.GetTempPath(), told.Last());
                    Assert.Equal(Path.GetTempPath(), edit.Directory);
                    Assert.True(edit.ExistSaidPath());
                    // Setting Text also raises the event. A GUID subfolder of the temp path is
                    // expected not to exist, so the check fails.
                    edit.Text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Assert.Equal(edit.Text, told.Last());
                    Assert.False(edit.ExistSaidPath());

                    // A folder picked through the dialog, then the path typed over: the typed one counts.
                    edit.Text = Path.GetTempPath();
                    // Every 50 ms the timer sets OK on any modal form that is open, which closes
                    // the dialog the browse button opens. PerformClick returns only after that
                    // dialog has closed.
                    using (var timer = new Timer { Interval = 50 })
                    {
                        timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.DialogResult = DialogResult.OK);
                        timer.Start();
                        edit.Controls.OfType<ButtonEdit>().Single().Controls.OfType<Button>().First().PerformClick();
                    }
                    Assert.True(edit.ExistSaidPath());
                    edit.Text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    // After the dialog, Directory follows the newly typed text and not the folder
                    // chosen before.
                    Assert.Equal(edit.Text, edit.Directory);
                    Assert.False(edit.ExistSaidPath());
                }
            });
        }

        [Fact]
        public void FileEditReadsAFileInAndAsksWhatToSave()
        {
            Ui.Run(() =>
            {
                using (var form = new Form())
                {
                    var edit = new OpenSaveFileButtonEdit();
                    form.Controls.Add(edit);
                    form.Show();
                    // The buttons are taken by order: the first opens a file and the second saves.
                    // Save starts disabled because no file is loaded.
                    Button[] buttons = edit.Controls.OfType<ButtonEdit>().Single().Controls.OfType<Button>().ToArray();
                    var chosen = new List<string>();
                    int queries = 0, asks = 0;
                    bool reload = true;
                    // Each entry keeps the file name and whether ExistDocument was already true
                    // when the event fired.
                    edit.ChoiceOfFiles += (s, name) => chosen.Add(name + ":" + edit.ExistDocument);
                    edit.QueryOfFile += (s, query) => queries++;
                    edit.CanReloadFile += () => { asks++; return reload; };
                    Assert.False(buttons[1].Enabled);

                    byte[] body = Encoding.UTF8.GetBytes("вміст");
                    // The directory part is dropped, so FileName becomes "doc.txt".
                    edit.LoadFileFromWithout(new MemoryStream(body), Path.Combine("dir", "doc.txt"));

                    Assert.Equal(new[] { "doc.txt:True" }, chosen);
                    Assert.Equal("doc.txt", edit.FileName);
                    Assert.Equal(body, edit.Read(true));
                    // Read(false) returns the name and body packed together, which the two
                    // extension methods split apart again.
                    byte[] packed = edit.Read(false);
                    Assert.Equal("doc.txt", packed.GetFileNameFromContent());
                    Assert.Equal(body, packed.GetFileBodyFromContent());

                    // Saving asks the owner for the content; with none given nothing is saved.
                    buttons[1].PerformClick();
                    Assert.Equal(1, queries);

                    // A refused reload keeps the file: neither the dialog nor the event comes.
                    reload = false;
                    buttons[0].PerformClick();
                    edit.LoadFileFromWithout(new MemoryStream(new byte[1]), "other.txt");
                    // CanReloadFile has been asked three times in all by this point. With reload
                    // false, no new ChoiceOfFiles comes and the file name stays the same.
                    Assert.Equal(3, asks);
                    Assert.Single(chosen);
                    Assert.Equal("doc.txt", edit.FileName);

                    // OnlyFirst shows only the open button, and None hides both buttons.
                    edit.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.OnlyFirst;
                    Assert.True(buttons[0].Visible);
                    Assert.False(buttons[1].Visible);
                    edit.ButtonsMode = OpenSaveFileButtonEdit.ButtonsSet.None;
                    Assert.False(buttons[0].Visible);
                }
            });
        }
    }
}
