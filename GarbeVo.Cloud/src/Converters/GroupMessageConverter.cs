/*
 * Turns a GroupMessage into readable text for display. The encrypted body is decrypted with its
 * group's key through the shared client manager and decoded as UTF-8. Sender, text and group are
 * written to the console. Any other value yields a fixed error string.
 */
using GPClient.Entity;
using GPClient.Message;
using GarbeVo.Cloud.Common;
using System;
using System.Text;
using System.Windows.Data;

namespace GarbeVo.Cloud.Converters
{
    public class GroupMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is GroupMessage)
            {
                var msg = value as GroupMessage;
                byte[] plainBytes = null;
                // Decrypts with the AES key of the message's group.
                ServerHelper.ClientManager.DecryptGroupAesData(msg.GroupID, msg.EncryptedMessage, msg.EncryptedMessageLength, out plainBytes);
                Console.WriteLine(msg.UserNikeName + "\t" + System.Text.Encoding.UTF8.GetString(plainBytes) + "\t" + msg.GroupID + "\n");
                return System.Text.Encoding.UTF8.GetString(plainBytes);
                
            }
            // Returned for any value that is not a GroupMessage, including null.
            return "类型错误";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
