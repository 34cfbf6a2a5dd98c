/*
 * Picks the chat bubble template for each message: a message whose UserID matches the locally
 * stored user gets the sender template, and every other message gets the recipient template.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.DataTemplateSelectors
{
    public class ChatMessageDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ChatSenderTemplate { get; set; }

        public DataTemplate ChatRecipientTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            long userID = ((ChatMessageModel)item).UserID;

            // Queried once per item; a null user makes the comparison below throw.
            UserModel userLocal = App.Database.UserGet();

            if (userID == userLocal.UserID)
            {
                return ChatSenderTemplate;
            }
            else
            {
                return ChatRecipientTemplate;
            }
        }
    }
}
