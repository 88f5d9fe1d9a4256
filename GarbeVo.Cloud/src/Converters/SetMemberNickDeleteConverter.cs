using GPClient.Entity;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace GarbeVo.Cloud.Converters
{
    /// <summary>
    /// 设置和删除按钮可见性
    /// </summary>
    public class SetMemberNickDeleteConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var members = values[1] as ObservableCollection<ClientGroupMemberInfo>;
            GroupMemberType memberType = (GroupMemberType)values[0];
            // Looked up on every call, so a change to the current user's role is picked up. Null
            // when the current user is not in the collection.
            var selft = members == null ? null : members.FirstOrDefault(x => x.UserID == ServerHelper.UserId);
            // A master row never shows the buttons. A plain member, or a user not in the
            // collection, sees none. The master sees them on every other row. A manager sees them
            // only on rows that are neither master nor manager.
            if (memberType == GroupMemberType.GroupMaster)
            {
                return Visibility.Collapsed;
            }
            else if (selft == null || selft.MemberType == GroupMemberType.Member)
            {
                return Visibility.Collapsed;
            }
            else if (selft.MemberType == GroupMemberType.GroupMaster)
            {
                return Visibility.Visible;
            }
            else if (selft.MemberType == GroupMemberType.GroupManager)
            {
                if (memberType == GroupMemberType.GroupManager)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            // Reached only when the current user's type is none of the three handled roles.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
