// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：事务。
using System;
using System.Collections.Generic;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     事务：提交时执行 Commit，撤销时倒序执行 Undo，撤销已做的操作
    /// </summary>
    public sealed class Transaction
    {
        public Transaction()
        {
            Undo = new List<Action>();
            Commit = new List<Action>();
        }

        public long ID { get; set; }

        public Session Session { get; set; }

        /// <summary>
        ///     创建时声明的操作总数
        /// </summary>
        public long Sum { get; set; }

        public long Completed { get; private set; }

        /// <summary>
        ///     事务所操作的账号：登录的用户，或注册中的新用户
        /// </summary>
        public User User { get; set; }

        public List<Action> Undo { get; private set; }

        public List<Action> Commit { get; private set; }

        /// <summary>
        ///     记下完成的一项操作及其撤销方法
        /// </summary>
        public void Done(Action undo)
        {
            Completed++;
            Undo.Add(undo);
        }
    }

    public partial class Server
    {
        private readonly Dictionary<long, Transaction> m_Transactions = new Dictionary<long, Transaction>();

        /// <summary>
        ///     本会话的事务，没有时为 null
        /// </summary>
        private Transaction FindTransaction(Call call, long id)
        {
            Transaction transaction;
            return m_Transactions.TryGetValue(id, out transaction) && transaction.Session == call.Session ? transaction : null;
        }

        [Command(CommandCode.CreateTransactionArg, Access.Session)]
        private ErrorCode CreateTransaction(Call call)
        {
            Transaction transaction = new Transaction
            {
                ID = NextID(),
                Session = call.Session,
                Sum = call.Reader.ReadInt64(),
                User = call.Session.Logged ? call.Session.User : null
            };
            m_Transactions.Add(transaction.ID, transaction);
            call.Writer.Write(transaction.ID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.SubmitTransactionArg, Access.Session)]
        private ErrorCode SubmitTransaction(Call call)
        {
            Transaction transaction = FindTransaction(call, call.Reader.ReadInt64());
            if (transaction == null) return ErrorCode.InvalidParameters;
            m_Transactions.Remove(transaction.ID);
            foreach (Action commit in transaction.Commit) commit();
            call.Writer.Write(transaction.Completed);
            call.Writer.Write(Math.Max(0, transaction.Sum - transaction.Completed));
            return ErrorCode.Success;
        }

        [Command(CommandCode.RevokeTransactionArg, Access.Session)]
        private ErrorCode RevokeTransaction(Call call)
        {
            Transaction transaction = FindTransaction(call, call.Reader.ReadInt64());
            if (transaction == null) return ErrorCode.InvalidParameters;
            Revoke(transaction);
            return ErrorCode.Success;
        }

        private void Revoke(Transaction transaction)
        {
            m_Transactions.Remove(transaction.ID);
            for (int i = transaction.Undo.Count - 1; i >= 0; i--) transaction.Undo[i]();
            Log("transaction {0} revoked", transaction.ID);
        }
    }
}
