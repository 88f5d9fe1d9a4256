/*
 * Multi-binding converter that sets the visibility of the group-manager controls. values[0] is a
 * member's GroupMemberType and values[1] is the group's member collection. A master or manager
 * type shows the controls at once. Otherwise the current user, matched by ServerHelper.UserId, is
 * looked up in the collection, and the controls show only when that user is the group master.
 */
using System;
using System.Linq;
using System.Windows.Data;
using GarbeVo.Cloud.Common;
using System.Collections.ObjectModel;
using GPClient.Entity;
using GPProtocol.Entity;
using System.Windows;

namespace GarbeVo.Cloud.Converters
{
    /// <summary>
    /// 获取群管理员UI数据绑定
    /// </summary>
    public class SetGroupMangerConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A direct cast, so a values[0] that is not a GroupMemberType throws.
            var memberType = (GroupMemberType)values[0];
            if (memberType == GroupMemberType.GroupMaster || memberType == GroupMemberType.GroupManager)
            {
                return Visibility.Visible;
            }
            else
            {
                // Any other object in values[1] becomes null here and is treated as if the user
                // were absent.
                var members = values[1] as ObservableCollection<ClientGroupMemberInfo>;
                var self = members == null ? null : members.FirstOrDefault(x => x.UserID == ServerHelper.UserId);
                // Hidden when the current user is not in the member collection.
                if (self == null)
                {
                    return Visibility.Collapsed;
                }
                // A current user who is a manager or a plain member gets the controls collapsed.
                if (self.MemberType == GroupMemberType.GroupMaster)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
