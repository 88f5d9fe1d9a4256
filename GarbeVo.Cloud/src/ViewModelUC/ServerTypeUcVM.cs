/*
 * Prepares and records the user's choice of storage servers. OnLoad runs a worker that creates a
 * data-server entry for each server type that has none, and its completion handler then starts the
 * public and private refreshes. Each refresh is throttled, asks the client manager for current
 * server states, pairs each state with its data-server entry by TypeID, and replaces the bound
 * list on the dispatcher. The view's selections are held as IList; OnSelectedOk closes only once
 * the combined count reaches ConstDefine.MinCloud, and OnUnLoaded writes the selection to a binary
 * config file under the same condition.
 */
using GPClient.Entity;
using GPProtocol;
using GPProtocol.Entity;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GalaSoft.MvvmLight.Command;
using GarbeVo.Cloud.Tool;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Diagnostics;

namespace GarbeVo.Cloud.ViewModelUC
{
    /// <summary>
    /// View model for choosing storage servers: creates missing server entries, lists public and
    /// private servers with latency, and saves the selection on unload when at least two are
    /// picked.
    /// </summary>
    public class ServerTypeUcVM : CustomViewModel
    {
        /// <summary>
        /// Replaced whole by each public refresh rather than edited in place, and null until the
        /// first refresh has assigned it.
        /// </summary>
        private ObservableCollection<BindClientServerInfo> clientServerList;
        private ObservableCollection<BindClientServerInfo> privateClientServerList;
        /// <summary>
        /// Typed as IList so the view can hand over its selected items; the save loops cast each
        /// item to ClientServerInfo.
        /// </summary>
        private IList selectedPublicList;
        private IList selectedPrivateList;

        public ServerTypeUcVM()
            : base()
        {
            this.SelectedOkCommand = new RelayCommand(OnSelectedOk);
            this.RefreshPublicCommand = new RelayCommand(OnRefreshPublic);
            this.RefreshPrivateCommand = new RelayCommand(OnRefreshPrivate);

            // Both start as empty collections, so the counts read in OnSelectedOk and OnUnLoaded
            // are zero rather than a null reference until the view assigns its own list.
            this.SelectedPublicList = new ObservableCollection<ClientServerInfo>();
            this.SelectedPrivateList = new ObservableCollection<ClientServerInfo>();
            
        }
        /// <summary>
        /// Tick stamp of the last accepted public refresh; zero lets the first call through at
        /// once.
        /// </summary>
        private long lastPublic=0;
        private void OnRefreshPublic()
        {
            // DateTime ticks are 100 ns, so 30 * 1000 * 1000 ticks is 3 seconds; refreshes sooner
            // than that after the last accepted one are dropped.
            if ((DateTime.Now.Ticks - lastPublic) < 30 * 1000 * 1000) return;
            // Stamped before the work starts, so a refresh that fails still holds off the next one
            // for the full interval.
            lastPublic = DateTime.Now.Ticks;
            Debugger.Log(1, "", "刷新公有云\r\n");
            IsLoading = true;
            
            // Builds a fresh list and swaps it in whole on the dispatcher, so the bound collection
            // is never changed from the worker thread.
            DoWorkEventHandler DoWork = (s, e) =>
            {
                try
                {
                    // The returned code is not checked; the state list read next is used whatever
                    // it is.
                    ErrorCode errCode = ServerHelper.ClientManager.UpdatePublicServerStateList();
                    ObservableCollection<BindClientServerInfo> tempList = new ObservableCollection<BindClientServerInfo>();
                    // Copies the manager's current list into a new collection, so the loop walks a
                    // snapshot of it.
                    ObservableCollection<DataServerStateInfo> serverStateList = new ObservableCollection<DataServerStateInfo>(ServerHelper.ClientManager.PublicServerStateList);
                    foreach (DataServerStateInfo state in serverStateList)
                    {
                        // If no DataServerList entry matches the type, tempServerInfo is null and
                        // the log line below throws; the catch then skips the whole refresh.
                        ClientServerInfo tempServerInfo = ServerHelper.ClientManager.DataServerList.FirstOrDefault(x => x.ServerType.TypeID == state.ServerType.TypeID);
                        // Combines the stored server entry with the delay and state reported for
                        // that type.
                        BindClientServerInfo bindServerInfo = new BindClientServerInfo(tempServerInfo, state.Delay, state.State);
                        Debugger.Log(1, "", tempServerInfo.ServerType.TypeName + " 延迟:" + state.Delay + "\r\n");
                        tempList.Add(bindServerInfo);
                    }
                    // Invoke blocks the worker until the assignment has run on the UI thread, and
                    // the binding gets a single PropertyChanged for the new list.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { this.ClientServerList = tempList; }));
                }
                catch (Exception ex) { LogHelper.WriteLinInfo("UpdatePublicServerStateList()" + ex.Message); }
                // Sits after the try/catch, so the flag clears whether the refresh succeeded or
                // was caught.
                IsLoading = false;
            };
            //如果dispatch的线程和当前线程相同 启动后台线程执行如果不一直接执行
            if (System.Windows.Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                // A call on the dispatcher thread, such as from the command, moves the work to a
                // background worker so the UI does not wait on the server.
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += DoWork;
                worker.RunWorkerAsync();
            }
            else
            {
                // On any other thread the body runs inline and blocks that caller until the list
                // is swapped; it reads neither argument, so null is accepted for both.
                DoWork.Invoke(null, null);
            }
            
        }
        /// <summary>
        /// Kept apart from lastPublic, so a public refresh does not hold off a private one.
        /// </summary>
        private long lastPrivate = 0;
        private void OnRefreshPrivate()
        {
            // Same 3-second throttle as the public refresh, tracked separately.
            if ((DateTime.Now.Ticks - lastPrivate) < 30 * 1000 * 1000) return;
            lastPrivate = DateTime.Now.Ticks;
            Debugger.Log(1, "", "刷新私有云\r\n");
            IsLoading = true;
            DoWorkEventHandler DoWork = (s, e) =>
            {
                try
                {
                    // As in the public refresh, the returned code is not checked.
                    ErrorCode errCode = ServerHelper.ClientManager.UpdatePrivateServerStateList();
                    ObservableCollection<BindClientServerInfo> tempList = new ObservableCollection<BindClientServerInfo>();
                    ObservableCollection<DataServerStateInfo> serverStateList = new ObservableCollection<DataServerStateInfo>(ServerHelper.ClientManager.PrivateServerStateList);
                    foreach (DataServerStateInfo state in serverStateList)
                    {
                        // Same TypeID lookup as the public refresh, with the same outcome when no
                        // entry matches.
                        ClientServerInfo tempServerInfo = ServerHelper.ClientManager.DataServerList.FirstOrDefault(x => x.ServerType.TypeID == state.ServerType.TypeID);
                        BindClientServerInfo bindServerInfo = new BindClientServerInfo(tempServerInfo, state.Delay, state.State);
                        Debugger.Log(1, "", tempServerInfo.ServerType.TypeName + " 延迟:" + state.Delay + "\r\n");
                        tempList.Add(bindServerInfo);
                    }
                    // The private list is likewise swapped whole on the dispatcher.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { this.PrivateClientServerList = tempList; }));
                }
                catch (Exception ex) { LogHelper.WriteLinInfo("UpdatePrivateServerStateList()" + ex.Message); }
                IsLoading = false;
            };
            //如果dispatch的线程和当前线程相同 启动后台线程执行如果不一直接执行
            if (System.Windows.Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += DoWork;
                worker.RunWorkerAsync();
            }
            else
            {
                DoWork.Invoke(null, null);
            }
        }

        /// <summary>
        /// Makes sure every known server type has a data-server entry before the lists are
        /// refreshed; the refreshes look up entries by TypeID.
        /// </summary>
        protected override void OnLoad()
        {
            this.IsLoading = true;
            System.ComponentModel.BackgroundWorker workerInit = new System.ComponentModel.BackgroundWorker();

            Debugger.Log(1, "", "ServerTypeUcVM OnLoad\r\n");
            workerInit.DoWork += (s, e) =>
            {
                
                // Any exception outside the inner try, such as from reading the type list, is
                // swallowed by the empty catch below without logging, and finally still runs.
                try
                {
                    Debugger.Log(1, "", "ServerTypeUcVM DoWork\r\n");
                    DataServerTypeInfo[] serverTypes = ServerHelper.ClientManager.ServerTypeList;
                    foreach (DataServerTypeInfo item in serverTypes)
                    {
                        // Matches on TypeID, the same key the refreshes use later to find each
                        // entry.
                        ClientServerInfo tempServerInfo = ServerHelper.ClientManager.DataServerList.FirstOrDefault(x => x.ServerType.TypeID == item.TypeID);
                        if (tempServerInfo == null)
                        {
                            try
                            {
                                long serverId;
                                // Empty strings are passed for the two unnamed arguments; a
                                // failure is only logged and the loop goes on to the next type.
                                ErrorCode errCode = ServerHelper.ClientManager.CreateDataServerInfo(item.TypeID,"","", out serverId);
                                if (errCode != ErrorCode.Success)
                                {
                                    LogHelper.WriteLinInfo("CreateDataServerInfo创建服务器失败错误代码：" + errCode.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLinInfo("CreateDataServerInfo" + ex.Message);
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    Debugger.Log(1, "", "ServerTypeUcVM e.Cancel = true\r\n"); 
                    // Setting Cancel in DoWork marks the completed event as cancelled, but the
                    // completed handler does not read that flag and refreshes anyway.
                    e.Cancel = true;
                    IsLoading = false;
                }
            };
            // Both refreshes start only after creation finishes, so their lookups can find the
            // newly created entries.
            workerInit.RunWorkerCompleted += (s, e) =>
            {
                Debugger.Log(1, "", "ServerTypeUcVM worker.RunWorkerCompleted\r\n"); 
                // Both refreshes still pass through their throttles here, so one accepted in the
                // last three seconds is skipped.
                this.OnRefreshPublic();
                this.OnRefreshPrivate();
            };
            workerInit.RunWorkerAsync();
        }

        /// <summary>
        /// Bound to the public server list; set only by OnRefreshPublic, on the dispatcher.
        /// </summary>
        public ObservableCollection<BindClientServerInfo> ClientServerList
        {
            get { return clientServerList; }
            set
            {
                clientServerList = value;
                this.RaisePropertyChanged("ClientServerList");
            }
        }
        public ObservableCollection<BindClientServerInfo> PrivateClientServerList
        {
            get { return privateClientServerList; }
            set
            {
                privateClientServerList = value;
                this.RaisePropertyChanged("PrivateClientServerList");
            }
        }
        /// <summary>
        /// The setter replaces the held list and raises PropertyChanged; OnSelectedOk and
        /// OnUnLoaded read whichever list was assigned last.
        /// </summary>
        public IList SelectedPublicList
        {
            get { return selectedPublicList; }
            set
            {
                selectedPublicList = value;
                this.RaisePropertyChanged("SelectedPublicList");
            }
        }
        public IList SelectedPrivateList
        {
            get { return selectedPrivateList; }
            set
            {
                selectedPrivateList = value;
                this.RaisePropertyChanged("SelectedPrivateList");
            }
        }
        public RelayCommand SelectedOkCommand { get; private set; }
        public RelayCommand RefreshPublicCommand { get; private set; }
        public RelayCommand RefreshPrivateCommand { get; private set; }
        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void OnCloseEvent()
        {
            base.OnCloseEvent();
        }
        /// <summary>
        /// Persists the selection only when at least two servers are chosen; otherwise no config
        /// file is written. The order is public servers first, then private.
        /// </summary>
        protected override void OnUnLoaded()
        {
            // Assumes the view still holds non-null lists here; the constructor sets them.
            if ((this.selectedPublicList.Count + this.selectedPrivateList.Count) >= ConstDefine.MinCloud)
            {
                // Each selected server is turned into a DataServerType holding its id, type name
                // and public flag, the shape that is written to the config file.
                List<DataServerType> seletedList = new List<DataServerType>();
                foreach (ClientServerInfo info in this.SelectedPublicList)
                {
                    DataServerType serverType = new DataServerType
                    {
                        Id = info.ServerID,
                        Name = info.ServerType.TypeName,
                        IsPublic = info.ServerType.IsPublic
                    };
                    seletedList.Add(serverType);
                }
                // Reads the field directly, where the public loop reads through the property; both
                // give the same list.
                foreach (ClientServerInfo info in this.selectedPrivateList)
                {
                    DataServerType serverType = new DataServerType
                    {
                        Id = info.ServerID,
                        Name = info.ServerType.TypeName,
                        IsPublic = info.ServerType.IsPublic
                    };
                    seletedList.Add(serverType);
                }
                // The path comes from ServerHelper.Server, and the list is written with binary
                // serialization.
                SerialTool.SerialByBinary(seletedList, ServerHelper.Server.cloudConfigConfigPaht);
            }
            // The base handler runs whether or not the selection was saved.
            base.OnUnLoaded();
        }
        private void OnSelectedOk()
        {
            // Same two-server minimum as OnUnLoaded; closing is refused below it.
            if ((this.SelectedPublicList.Count + this.SelectedPrivateList.Count) < ConstDefine.MinCloud)
            {
                // The dialog offers OK and Cancel, but its result is not read; either answer
                // leaves the panel open for more selection.
                ShowHelper.MessageBoxDialog("提示", "最少选择" + ConstDefine.MinCloud + "个云", MsgBoxBtn.OkCancel,false,false);
            }
            else
            {
                // Reached only once the combined selection count meets the minimum.
                this.OnClose(this);
            }
        }//OnSelectedOk
    }
}//namespace
