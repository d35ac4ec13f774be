/*
 * Opens each of the app's four dialogs through the runner interface, checks the texts it shows,
 * taps a button and reads back the result the app reports. Every dialog call is followed by
 * Phone.Idle before the page is read. Every tap must collapse the dialog again. Each answer comes
 * back as one SetResult or SetLoginResult call carrying the id passed in.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class DialogTests
    {
        // the user taps the button of that caption in the dialog
        private static void Tap(string _dialog, string _button)
        {
            Panel dialog = Phone.Find<Panel>(_dialog);
            // Buttons are searched directly in the dialog and one level down in StackPanel rows;
            // Single fails the test when no button, or more than one, has that caption.
            Button button = dialog.Children.OfType<Button>().Concat(dialog.Children.OfType<StackPanel>().SelectMany(row => row.Children.OfType<Button>())).Single(b => (string)b.Content == _button);
            Phone.Ui(() => button.Tap());
            Assert.Equal(Visibility.Collapsed, dialog.Visibility);
        }

        [Fact]
        public void MessageShowsCaptionAndBodyAndAnswersOK()
        {
            ICPPInterface app = Phone.Start();
            app.ShowMessage("Caption", "Body", 3);
            Phone.Idle();
            Assert.Equal(Visibility.Visible, Phone.Find<UIElement>("MessageDialog").Visibility);
            Assert.Equal("Caption", Phone.Find<TextBlock>("MessageTitle").Text);
            Assert.Equal("Body", Phone.Find<TextBlock>("MessageBody").Text);
            Tap("MessageDialog", "OK");
            // OK answers status 1 with the text "OK".
            Assert.Equal(new[] { "SetResult(3, 1, OK)" }, Direct3DBackground.Calls);
        }

        [Fact]
        public void InputAnswersTheTypedTextOrCancel()
        {
            ICPPInterface app = Phone.Start();
            app.InputDialog("Caption", "Your name?", "Ann", 4);
            Phone.Idle();
            Assert.Equal(Visibility.Visible, Phone.Find<UIElement>("InputDialog").Visibility);
            Assert.Equal("Your name?", Phone.Find<TextBlock>("InputTitle").Text);
            Assert.Equal("Ann", Phone.Find<TextBox>("InputTextBox").Text);
            // The text is changed before OK, so the result must carry the edited text, not the
            // initial "Ann".
            Phone.Find<TextBox>("InputTextBox").Text = "Bob";
            Tap("InputDialog", "OK");
            app.InputDialog("Caption", "Again?", "", 5);
            Phone.Idle();
            Tap("InputDialog", "Cancel");
            // OK gives status 1 with the box's text; Cancel gives status 0 with empty text.
            Assert.Equal(new[] { "SetResult(4, 1, Bob)", "SetResult(5, 0, )" }, Direct3DBackground.Calls);
        }

        [Fact]
        public void QuestionAnswersYesOrNo()
        {
            ICPPInterface app = Phone.Start();
            app.QuestionDialog("Caption", "Sure?", 6);
            Phone.Idle();
            Assert.Equal("Sure?", Phone.Find<TextBlock>("QuestionTitle").Text);
            Tap("QuestionDialog", "Yes");
            app.QuestionDialog("Caption", "Really?", 7);
            Phone.Idle();
            Tap("QuestionDialog", "No");
            // Yes answers status 1 with text "1"; No answers status 0 with text "0".
            Assert.Equal(new[] { "SetResult(6, 1, 1)", "SetResult(7, 0, 0)" }, Direct3DBackground.Calls);
        }

        [Fact]
        public void LoginAnswersUserAndPasswordOrCancel()
        {
            ICPPInterface app = Phone.Start();
            app.LoginDialog("ann", "secret", 8);
            Phone.Idle();
            Assert.Equal(Visibility.Visible, Phone.Find<UIElement>("LoginDialog").Visibility);
            Assert.Equal("ann", Phone.Find<TextBox>("LoginUserName").Text);
            Assert.Equal("secret", Phone.Find<TextBox>("LoginPassowrd").Text);
            Tap("LoginDialog", "OK");
            app.LoginDialog("bob", "", 9);
            Phone.Idle();
            Tap("LoginDialog", "Cancel");
            // OK gives the user name's length (3 for "ann") and the text "ann#secret", user name
            // and password joined by '#'. Cancel gives 0 and empty text, even though a user name
            // was offered.
            Assert.Equal(new[] { "SetLoginResult(8, 3, ann#secret)", "SetLoginResult(9, 0, )" }, Direct3DBackground.Calls);
        }
    }
}
