// Stand-in for the chat control's message types (author, text message, send arguments); no view.
using System;

namespace Syncfusion.XForms.Chat
{
    public class Author
    {
        public string Name { get; set; }
        public string Avatar { get; set; }
    }

    public class TextMessage
    {
        public Author Author { get; set; }
        public string Text { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
        public object Data { get; set; }
    }

    public class SendMessageEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public TextMessage Message { get; set; }
    }
}
