/*
 * Provides view models for the contacts area. LinkManListUcVM reads the user's group list once in
 * its constructor and fills FriendGroups with six fixed User entries, two for each of the
 * GroupName values "1", "2" and "3". User is a bindable record with a name, a signature and a
 * group name. LinkManUcVm switches among the friend, group and recent pages by setting three
 * Visibility properties so that exactly one is Visible, and it starts on the group page. It also
 * obtains a LinkGroupListUcVm from ViewModelFactory and opens the personal-information dialog.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using GPClient.Entity;
using System.Windows;
using GarbeVo.Cloud.UserControls;

namespace GarbeVo.Cloud.ViewModelUC
{
    public class LinkManListUcVM : CustomViewModel
    {
        /// <summary>
        /// 保存该登录用户参加的群列表
        /// </summary>
        List<ClientGroupInfo> groupInfos;

        /// <summary>
        /// The setter raises a change notification, but the constructor fills the backing field
        /// directly.
        /// </summary>
        public List<ClientGroupInfo> GroupInfos
        {
            get { return groupInfos; }
            set { groupInfos = value; RaisePropertyChanged("GroupInfos"); }
        }

        ObservableCollection<User> friendGroups;

        public ObservableCollection<User>  FriendGroups
        {
            get { return friendGroups; }
            set { friendGroups = value; RaisePropertyChanged("FriendGroups"); }
        }

        /// <summary>
        /// 开始群会话
        /// </summary>
        public RelayCommand<object> StarTalkCommand { get; private set; }

        public LinkManListUcVM()
        {
            FriendGroups = new ObservableCollection<User>();
            StarTalkCommand = new RelayCommand<object>(OnStarTalk);

            // The out argument writes the field and skips the setter, so no GroupInfos
            // notification is raised; the returned ErrorCode is ignored.
            ServerHelper.ClientManager.GetGroupList(out groupInfos );

            // Members of the same GroupName are added next to each other, so the collection holds
            // the two users of group "1", then the two of "2", then the two of "3".
            User user1 = new User() { Name = "123", GroupName="1", Signature="个性签名" };
            User user13 = new User() { Name = "ggg", GroupName = "1", Signature = "个性签名" };
            User user2 = new User() { Name = "mmm", GroupName = "2", Signature="个性签名" };
            User user3 = new User() { Name = "qqq", GroupName = "2", Signature = "个性签名" };
            User user4 = new User() { Name = "yyy", GroupName = "3", Signature = "个性签名" };
            User user5 = new User() { Name = "uuu", GroupName = "3", Signature = "个性签名" };
            FriendGroups.Add(user1);
            FriendGroups.Add(user13);
            FriendGroups.Add(user2);
            FriendGroups.Add(user3);
            FriendGroups.Add(user4);
            FriendGroups.Add(user5);
        }

        /// <summary>
        /// 打开群会话
        /// </summary>
        /// <param name="obj"></param>
        void OnStarTalk(object obj)
        {
            
        }
    }
    /// <summary>
    /// Every setter raises PropertyChanged even when the new value equals the old one.
    /// </summary>
    public class User : ViewModelBase
    {
        string name;
        string signature;
        string groupName;

        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }
        public string Signature
        {
            get { return signature; }
            set { signature = value; RaisePropertyChanged("Signature"); }
        }

        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; RaisePropertyChanged("GroupName"); }
        }

        
    }

    public class LinkManUcVm : CustomViewModel
    {
        
        private LinkGroupListUcVm linkGroupListUcVm;

        /// <summary>
        /// Read from ServerHelper.UserId once, when the view model is constructed; the property has
        /// no setter, so a later change to ServerHelper.UserId does not show here.
        /// </summary>
        private long userId = ServerHelper.UserId;
        public long UserId
        {
            get { return userId; }
        }

        /// <summary>
        /// All three pages start Collapsed; the constructor then calls OnGroupPage, which makes the
        /// group page the one visible at start.
        /// </summary>
        private Visibility friendPageVisibility = Visibility.Collapsed;

        public Visibility FriendPageVisibility
        {
            get { return friendPageVisibility; }
            set
            {
                friendPageVisibility = value;
                RaisePropertyChanged("FriendPageVisibility");
            }
        }

        private Visibility groupPageVisibility = Visibility.Collapsed;

        public Visibility GroupPageVisibility
        {
            get { return groupPageVisibility; }
            set
            {
                groupPageVisibility = value;
                RaisePropertyChanged("GroupPageVisibility");
            }
        }

        private Visibility recentlyPageVisibility = Visibility.Collapsed;

        public Visibility RecentlyPageVisibility
        {
            get { return recentlyPageVisibility; }
            set
            {
                recentlyPageVisibility = value;
                RaisePropertyChanged("RecentlyPageVisibility");
            }
        }
        
        public RelayCommand<object> FriendPageCommand { get; private set; }
        public RelayCommand<object> GroupPageCommand { get; private set; }
        public RelayCommand<object> RecentlyPageCommand { get; private set; }
        public RelayCommand EditPersonalInformationCommand { get; private set; }

        public LinkManUcVm()
        {
            FriendPageCommand = new RelayCommand<object>(OnFriendPage);
            GroupPageCommand = new RelayCommand<object>(OnGroupPage);
            RecentlyPageCommand = new RelayCommand<object>(OnRecentlyPage);
            EditPersonalInformationCommand = new RelayCommand(OnEditPersonalInformation);

            // Fetched before OnGroupPage runs, so the group list view model already exists when
            // its page becomes visible.
            linkGroupListUcVm = ViewModelFactory.GetViewModel<LinkGroupListUcVm>(true);
            OnGroupPage(null);
        }

        private void OnEditPersonalInformation()
        {
            // The dialog receives the user ID first as a long and then as a string, the same shape
            // that the group-info dialog receives for a group.
            ShowHelper.ShowDialogUc<PersonalInformationUC>("个人资料", new object[] { ServerHelper.UserId, ServerHelper.UserId.ToString() });
        }

        /// <summary>
        /// Each page handler sets all three visibilities. A new page therefore needs a new property
        /// and an update to every handler, so that only one page stays Visible.
        /// </summary>
        private void OnFriendPage(object args)
        {
            FriendPageVisibility = Visibility.Visible;
            GroupPageVisibility = Visibility.Collapsed;
            RecentlyPageVisibility = Visibility.Collapsed;
        }

        private void OnGroupPage(object args)
        {
            FriendPageVisibility = Visibility.Collapsed;
            GroupPageVisibility = Visibility.Visible;
            RecentlyPageVisibility = Visibility.Collapsed;
        }

        private void OnRecentlyPage(object args)
        {
            FriendPageVisibility = Visibility.Collapsed;
            GroupPageVisibility = Visibility.Collapsed;
            RecentlyPageVisibility = Visibility.Visible;
        }


    }
}
