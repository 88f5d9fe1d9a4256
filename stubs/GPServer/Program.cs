// 服务器替身的控制台入口（代替客户端所连接的服务器，只供开发和测试用）：
//     mono GPServer.exe [用户服务器端口] [公钥服务器端口] [三个数据服务器端口]
// 端口缺省取 App.config。标准输入的每一行当作手机扫到的二维码并确认登录："LOGINCODE 十六进制 账号 密码"。
using System;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace GPServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int userPort = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["UserPort"] ?? "9999");
            int publicKeyPort = int.Parse(args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["PublicKeyPort"] ?? "9998");
            int[] dataPorts = (args.Length > 2 ? args.Skip(2) : (ConfigurationManager.AppSettings["DataPorts"] ?? "9997 9996 9995").Split(' ')).Select(int.Parse).ToArray();
            using (Server server = new Server())
            {
                server.Host = ConfigurationManager.AppSettings["Host"] ?? server.Host;
                server.ActivationCode = ConfigurationManager.AppSettings["ActivationCode"] ?? server.ActivationCode;
                server.NotificationSenders.AddRange((ConfigurationManager.AppSettings["NotificationSenders"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                server.Logged += Console.WriteLine;
                server.Start(userPort, publicKeyPort, dataPorts);
                Console.WriteLine("user server 127.0.0.1:{0}, public-key server 127.0.0.1:{1}", server.UserPort, server.PublicKeyPort);
                // 要验证的数据服务器类型的账号："账号 密码"；不给时该类型也免验证
                string[] account = (ConfigurationManager.AppSettings["DataAccount"] ?? "").Split(' ');
                foreach (DataStore store in server.DataStores)
                {
                    Console.WriteLine("data server \"{0}\" (type {1}) 127.0.0.1:{2}", store.Name, store.TypeID, store.Listener.Port);
                    if (!store.IsFreeVerification && account.Length == 2) store.Accounts[account[0]] = account[1];
                    else store.IsFreeVerification = true;
                }

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.StartsWith("LOGINCODE ")) Console.WriteLine("LOGINCODE: {0}", server.ScanLoginCode(line));
                }
                // 标准输入关闭后继续服务
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
