// Stand-in for the XDesk frame program: the message handler's question dialog. The real frame takes the answers of a
// question from its message database; the stand-in offers the answers the message's dialog format allows.
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.MessageHandler;

namespace torneTec.XDeskFrame
{
    /// <summary>
    /// Shows a question with one button per answer and keeps the answer chosen.
    /// </summary>
    public sealed class QuestionDialog : Form
    {
        private static readonly DialogResultCode[] OptionAnswers = { DialogResultCode.Yes, DialogResultCode.No };

        private static readonly DialogResultCode[] AllAnswers =
        {
            DialogResultCode.Yes, DialogResultCode.YesToAll, DialogResultCode.No, DialogResultCode.NoToAll, DialogResultCode.Rename, DialogResultCode.Cancel,
        };

        /// <summary>Initializes a dialog showing <paramref name="text"/> with a button for each of <paramref name="answers"/>.</summary>
        public QuestionDialog(string text, IReadOnlyList<DialogResultCode> answers)
        {
            Answer = answers.Contains(DialogResultCode.Cancel) ? DialogResultCode.Cancel : DialogResultCode.No;
            Text = "XDesk";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            const int margin = 12;
            PictureBox icon = new PictureBox { Image = SystemIcons.Question.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(margin, margin) };
            Label label = new Label { Name = "QuestionText", Text = text, AutoSize = true, MaximumSize = new Size(480, 0), Location = new Point(icon.Right + margin, margin) };
            Controls.Add(icon);
            Controls.Add(label);
            int x = margin;
            int y = Math.Max(icon.Bottom, label.Bottom) + margin;
            foreach (DialogResultCode answer in answers)
            {
                Button button = new Button { Name = answer.ToString(), Text = Caption(answer), Location = new Point(x, y), Size = new Size(90, 26) };
                button.Click += (sender, e) =>
                {
                    Answer = answer;
                    DialogResult = DialogResult.OK;
                };
                Controls.Add(button);
                x = button.Right + 6;
                if (AcceptButton == null)
                {
                    AcceptButton = button;
                }

                if (answer == Answer)
                {
                    CancelButton = button;
                }
            }

            ClientSize = new Size(Math.Max(x - 6, label.Right) + margin, y + 26 + margin);
        }

        /// <summary>The answer chosen; Cancel (else No) when the dialog was closed without one.</summary>
        public DialogResultCode Answer { get; private set; }

        /// <summary>
        /// The answers a question offers: Yes and No for an option-select message box (its caller only asks whether the
        /// answer was Yes), otherwise every answer a caller can act on (Yes, Yes to All, No, No to All, Rename, Cancel).
        /// </summary>
        public static IReadOnlyList<DialogResultCode> AnswersFor(IMessage message)
        {
            return message is BaseMessage { DialogFormat: DialogFormat.OptionSelectMessageBox } ? OptionAnswers : AllAnswers;
        }

        private static string Caption(DialogResultCode answer)
        {
            return answer switch
            {
                DialogResultCode.YesToAll => "Yes to All",
                DialogResultCode.NoToAll => "No to All",
                _ => answer.ToString(),
            };
        }
    }
}
