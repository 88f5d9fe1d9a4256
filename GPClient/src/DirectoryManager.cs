/*
 * Runs file and folder operations against the remote storage service through a ClienManager
 * connection, and after each success updates the in-memory folder tree to match. Names are UTF-8
 * encoded and AES-encrypted before they are sent, and their plaintext byte length is sent
 * alongside them. Deletes and uploads group their server calls in a transaction, which is
 * submitted at the end or revoked on failure or cancellation. Folder deletion, upload and download
 * run on the thread pool and return a task object at once. Worker threads update its Progress,
 * ErrorCode, Exception and TaskState, and call task.Set() when the work ends. Upload splits a file
 * across several servers with a seeded RandomSplit, and download rebuilds the same split from the
 * seed stored with the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GPClient.Entity;
using GPClientCommon;
using GPProtocol;

namespace GPClient {
	/// <summary>
	/// 服务器上的目录管理器
	/// </summary>
	public sealed class DirectoryManager : ClientFolderInfo {

		/// <summary>
		/// Connection used for every server command and for encryption, decryption and data
		/// clients. It is the same object passed to the base constructor.
		/// </summary>
		ClienManager m_Client = null;

		/// <summary>
		/// Makes this manager a folder node: folder becomes its parent link, and name and id
		/// identify it on the server.
		/// </summary>
		internal DirectoryManager(ClienManager client, ClientFolderInfo folder, string name, long id)
			: base(client) {
			m_Client = client;
			Folder = folder;
			Name = name;
			ID = id;
		}

		///<summary>
		/// 获取文件信息
		/// <param name="fileID">文件ID</param>
		/// <param name="nameSpace">用户命名空间</param>
		/// <param name="fileInfo">获取的文件信息</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode GetFileInfo(long fileID, string nameSpace, out ClientFileInfo fileInfo) {
			// Fetches the encrypted record through m_Client and decrypts it with the inherited
			// DecryptFileInfo. On any error code, fileInfo is null and the code is returned
			// unchanged.
			GPProtocol.Entity.EncryptedFileInfo efileInfo;
			//获取加密的文件信息
			ErrorCode error = m_Client.GetFileInfo(fileID, nameSpace, out efileInfo);
			if (error != ErrorCode.Successful) {
				fileInfo = null;
				return error;
			}
			//解密文件信息
			fileInfo = DecryptFileInfo(efileInfo);

			return error;
		}

		///<summary>
		/// 移动文件 - 文件系统
		/// <param name="file">待移动文件</param>
		/// <param name="newFolder">移动到的新文件夹</param>
		/// <param name="newFileName">移动后的文件名</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode MoveFile(ClientFileInfo file, ClientFolderInfo newFolder, string newFileName) {

			//加密文件名
			byte[] byteName = Encoding.UTF8.GetBytes(newFileName);
			// The length is taken from the plaintext bytes before encryption, because the server
			// receives the ciphertext plus this original count. For example, "报告.txt" is 3+3+4 =
			// 10 bytes.
			byte nameLength = (byte)byteName.Length;
			byteName = m_Client.EncryptAesData(byteName);

			//发送移动命令
			ErrorCode error = m_Client.MoveFile("WP", file.ID, newFolder.ID, nameLength, byteName);

			//成功时更新内存结构
			if (error == ErrorCode.Successful) {
				// The local tree changes only after the server reports success. The file is
				// removed from its old parent before Folder is reassigned, because Folder is how
				// that old parent is found.
				file.Folder.RemoveFile(file);
				file.Folder = newFolder;
				newFolder.AddFile(file);
			}

			return error;

		}

		///<summary>
		/// 移动文件夹 - 文件系统
		/// <param name="folder">待移动文件夹</param>
		/// <param name="newFolder">移动到的新文件夹</param>
		/// <param name="newFolderName">移动后的文件夹名</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode MoveFolder(ClientFolderInfo folder, ClientFolderInfo newFolder, string newFolderName) {

			//加密文件名
			byte[] byteName = Encoding.UTF8.GetBytes(newFolderName);
			byte nameLength = (byte)byteName.Length;
			byteName = m_Client.EncryptAesData(byteName);

			//发送移动命令
			ErrorCode error = m_Client.MoveFolder("WP", folder.ID, newFolder.ID, nameLength, byteName);

			//成功时更新内存结构
			if (error == ErrorCode.Successful) {
				// Same order as in MoveFile: detach from the old parent, relink, then attach to
				// the new parent. This keeps the child in exactly one local folder list.
				folder.Folder.RemoveFolder(folder);
				folder.Folder = newFolder;
				newFolder.AddFolder(folder);
			}

			return error;

		}

		///<summary>
		/// 删除文件
		/// <param name="file">文件信息</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode DeleteFile(ClientFileInfo file) {
			// error starts as Unknown, so the catch block below can never report success.
			long transactionID = 0;
			ErrorCode error = ErrorCode.Unknown;
			try {
				//创建一个文件系统事务,使用API模式0
				error = m_Client.CreateTransaction(1, out transactionID);
				if (error != ErrorCode.Successful) return error;

				// Each entry names one server holding a part of the file and the handle of that
				// part.
				ClientFileServerInfo[] servers = file.ServerInfoList;

				foreach (ClientFileServerInfo serverInfo in servers) {

					//创建数据客户端
					error = m_Client.UpdateDataClient(serverInfo);
					// Failures in the loop throw rather than return, so control reaches the catch
					// block and the transaction is revoked.
					if (error != ErrorCode.Successful) throw new Exception("UpdateDataClient Error");
					DataClient dataClient = m_Client.GetDataClientByServerTypeID(serverInfo.ServerType.TypeID);
					// If UpdateDataClient succeeded but no client is found, error is still
					// Successful here. The catch then turns it into Unknown.
					if (dataClient == null) throw new Exception("client not exist");

					//删除服务器中的文件
					error = dataClient.DeleteFile("WP", serverInfo.ServerID, serverInfo.Handle, transactionID);
					if (error != ErrorCode.Successful) throw new Exception("DeleteFile Error");

				}

				//删除文件信息
				error = m_Client.DeleteFileInfo("WP", file.ID, transactionID);
				// A non-success code from DeleteFileInfo or SubmitTransaction is returned as is,
				// without throwing.
				if (error == ErrorCode.Successful) {
					long uploadSize, downloadSize;
					//提交事务
					error = m_Client.SubmitTransaction(transactionID, out uploadSize, out downloadSize);
					if (error == ErrorCode.Successful) {
						// The file leaves the local folder list only after the transaction has
						// been submitted.
						file.Folder.RemoveFile(file);
					}
				}

			}
			catch {
				//出错时撤销文件系统事务，并且不返回成功
				if (error == ErrorCode.Successful) error = ErrorCode.Unknown;
				try {
					m_Client.RevokeTransaction(transactionID);
				}
				catch { }
			}
			// On an early CreateTransaction failure the method returns before the try block, so no
			// revoke is attempted for a transaction ID of 0.
			return error;
		}

		///<summary>
		/// 创建删除文件夹任务
		/// <param name="folder">待删除文件夹</param>
		/// <param name="state">用户状态对象</param>
		/// <returns>删除文件夹任务</returns>
		///</summary>
		public DeleteFolderTask CreateDeleteFolderTask(ClientFolderInfo folder, object state) {
			// The task is returned already Running while the work continues on a pool thread.
			// Completion is signalled through task.Set() in the finally block, whatever the
			// outcome.
			DeleteFolderTask task = new DeleteFolderTask(folder, state);
			task.TaskState = TaskState.Running;

			ThreadPool.QueueUserWorkItem(args => {
				long transactionID = 0;
				try {
					//创建一个文件系统事务,使用API模式0
					task.ErrorCode = m_Client.CreateTransaction(1, out transactionID);
					if (task.ErrorCode != ErrorCode.Successful) {
						throw new Exception("CreateTransaction Error");
					}
					// Progress values 1, 2 and 3 mark the three setup steps. The per-file phase
					// below maps onto 3..100.
					task.Progress = 1;

					// The folder record is deleted inside the transaction first. Nothing becomes
					// final until the submit at the end.
					task.ErrorCode = m_Client.DeleteFolderInfo("WP", folder.ID, transactionID);
					if (task.ErrorCode != ErrorCode.Successful) {
						throw new Exception("DeleteFolderInfo Error");
					}
					task.Progress = 2;

					//获取目录的文件列表
					GPProtocol.Entity.EncryptedFileInfo[] fileInfos;
					// task.ErrorCode always holds the code of the last step, so after a failure it
					// is the code of the step that failed.
					task.ErrorCode = m_Client.GetFileInfoList("WP", folder.ID, true, out fileInfos);
					if (task.ErrorCode != ErrorCode.Successful) {
						throw new Exception("GetFileInfoList Error");
					}
					task.Progress = 3;

					int newProgress = 0;

					for (int i = 0; i < fileInfos.Length; i++) {
						// Each listed record arrives encrypted and is decrypted with the target
						// folder's DecryptFileInfo. CurrentFile then exposes the file being worked
						// on.
						ClientFileInfo fileInfo = folder.DecryptFileInfo(fileInfos[i]);
						task.CurrentFile = fileInfo;

						foreach (ClientFileServerInfo serverInfo in fileInfo.ServerInfoList) {

							// Cancellation is checked before every server-side part deletion.
							// Leaving Running revokes the transaction and returns without setting
							// Exception; the finally block still calls Set.
							if (task.TaskState != TaskState.Running) {
								try {
									//撤销文件系统事务
									m_Client.RevokeTransaction(transactionID);
								}
								catch { }
								return;
							}
							//创建数据客户端
							task.ErrorCode = m_Client.UpdateDataClient(serverInfo);
							if (task.ErrorCode != ErrorCode.Successful) {
								throw new Exception("UpdateDataClient Error");
							}
							// A part is deleted through the data client that matches the server's
							// type, inside the same transaction.
							DataClient dataClient = m_Client.GetDataClientByServerTypeID(serverInfo.ServerType.TypeID);
							if (dataClient == null) throw new Exception("client not exist");

							//删除服务器中的文件
							task.ErrorCode = dataClient.DeleteFile("WP", serverInfo.ServerID, serverInfo.Handle, transactionID);
							if (task.ErrorCode != ErrorCode.Successful) {
								throw new Exception("DeleteFile Error");
							}
						}
						// Each file takes two steps out of 2n, scaled to 97 and offset by 3.
						// Example with 4 files: file 0 gives 15 then 27, file 3 gives 87 then 100.
						newProgress = (((i * 2 + 1) * 97) / (fileInfos.Length * 2)) + 3;
						// Progress is only ever raised, never lowered.
						if (newProgress > task.Progress) {
							task.Progress = newProgress;
						}

						// A second cancellation check sits between removing a file's parts and
						// removing its record, so a stop here revokes both.
						if (task.TaskState != TaskState.Running) {
							try {
								//撤销文件系统事务
								m_Client.RevokeTransaction(transactionID);
							}
							catch { }
							return;
						}
						//删除文件信息
						task.ErrorCode = m_Client.DeleteFileInfo("WP", fileInfo.ID, transactionID);
						if (task.ErrorCode != ErrorCode.Successful) {
							throw new Exception("DeleteFileInfo Error");
						}
						newProgress = (((i * 2 + 2) * 97) / (fileInfos.Length * 2)) + 3;
						if (newProgress > task.Progress) {
							task.Progress = newProgress;
						}
					}

					// This is the last cancellation point before the submit. After the submit, the
					// deletion cannot be revoked.
					if (task.TaskState != TaskState.Running) {
						try {
							//撤销文件系统事务
							m_Client.RevokeTransaction(transactionID);
						}
						catch { }
						return;
					}
					//提交事务
					long uploadSize, downloadSize;
					task.ErrorCode = m_Client.SubmitTransaction(transactionID, out uploadSize, out downloadSize);
					if (task.ErrorCode != ErrorCode.Successful) {
						throw new Exception("SubmitTransaction Error");
					}
					//将文件夹移除
					if (folder == this) {
						// When the deleted folder is this manager itself, it is removed through
						// this instance's own RemoveFolder. Otherwise the parent drops it.
						RemoveFolder(folder);
					}
					else {
						folder.Folder.RemoveFolder(folder);
					}
					task.TaskState = TaskState.Completed;
				}
				catch (Exception ex) {
					task.Exception = ex;
					task.TaskState = TaskState.Failed;
					// A transaction ID of 0 means CreateTransaction never produced one, so there
					// is nothing to revoke.
					if (transactionID != 0) {
						try {
							//撤销文件系统事务
							m_Client.RevokeTransaction(transactionID);
						}
						catch { }
					}
				}
				finally {
					//通知任务执行完毕
					task.Set();
				}
			});
			return task;
		}

		///<summary>
		/// 创建文件夹
		/// <param name="name">文件夹名称</param>
		/// <param name="parentFolder">父文件夹对象</param>
		/// <param name="folder">文件夹对象</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode CreateFolder(string name, ClientFolderInfo parentFolder, out ClientFolderInfo folder) {
			long newFolderID;
			//加密文件夹的名称
			byte[] byteName = Encoding.UTF8.GetBytes(name);
			byte nameLength = (byte)byteName.Length;
			byteName = m_Client.EncryptAesData(byteName);

			//发送创建文件夹命令
			ErrorCode error = m_Client.CreateFolderInfo("WP", parentFolder.ID, nameLength, byteName, out newFolderID);

			folder = null;

			if (error == ErrorCode.Successful) {

				folder = new ClientFolderInfo(m_Client);
				folder.ID = newFolderID;
				folder.Name = name;
				folder.CreationTime = DateTime.Now;
				folder.Folder = parentFolder;

				parentFolder.AddFolder(folder);
			}

			return error;
		}

		///<summary>
		/// 重命名文件 - 名字空间系统
		/// <param name="file">文件信息</param>
		/// <param name="name">新文件名</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode RenameFile(ClientFileInfo file, string name) {
			//加密文件名
			byte[] byteName = Encoding.UTF8.GetBytes(name);
			byte nameLength = (byte)byteName.Length;
			byteName = m_Client.EncryptAesData(byteName);

			//发送重命名文件命令
			ErrorCode error = m_Client.RenameFile("WP", file.ID, nameLength, byteName);

			if (error == ErrorCode.Successful) {

				file.Name = name;
			}
			return error;
		}

		///<summary>
		/// 重命名文件夹 - 名字空间系统
		/// <param name="folder">文件夹名称</param>
		/// <param name="name">新文件夹名</param>
		/// <returns>应答包的错误码</returns>
		///</summary>
		public ErrorCode RenameFolder(ClientFolderInfo folder, string name) {
			//加密文件夹名
			byte[] byteName = Encoding.UTF8.GetBytes(name);
			byte nameLength = (byte)byteName.Length;
			byteName = m_Client.EncryptAesData(byteName);

			//发送重命名文件夹命令
			ErrorCode error = m_Client.RenameFolder("WP", folder.ID, nameLength, byteName);

			if (error == ErrorCode.Successful) {

				folder.Name = name;
			}
			return error;
		}

		///<summary>
		/// 创建文件上传任务
		/// <param name="file">待上传文件路径</param>
		/// <param name="folder">存放的文件夹</param>
		/// <param name="serverList">服务器列表</param>
		/// <param name="state">用户状态对象</param>
		/// <returns>文件上传任务</returns>
		///</summary>
		public UploadTask CreateUploadFileTask(string file, ClientFolderInfo folder, ClientServerInfo[] serverList, object state) {
			// These argument checks run on the caller's thread, so a null list or a list of fewer
			// than two servers throws before any work is queued.
			UploadTask task = new UploadTask(file, folder, state);
			task.TaskState = TaskState.Running;

			if (serverList == null) throw new ArgumentNullException("serverList");
			if (serverList.Length < 2) throw new ArgumentException("serverList");

			ThreadPool.QueueUserWorkItem(args => {
				long transactionID = 0;
				try {

					//加载服务端
					task.ErrorCode = m_Client.UpdateDataClientList(serverList);
					// This failure happens before any transaction exists, so the finally block
					// sees transactionID 0 and skips the revoke.
					if (task.ErrorCode != ErrorCode.Successful) {
						task.Exception = new Exception("UpdateDataClient Error");
						task.TaskState = TaskState.Failed;
						return;
					}

					using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read)) {
						// FileLength is the whole local file length. The seed drawn next feeds
						// RandomSplit and is also stored in the server-info blob, so that a
						// download can rebuild the same split.
						task.FileLength = fs.Length;

						//创建随机因子
						int seed = new Random().Next();

						//创建随机分配器,用于将数据分配到服务器
						RandomSplit rand = new RandomSplit(seed, 1, 4, serverList.Length, fs.Length);

						//创建一个文件系统事务,使用API模式0
						task.ErrorCode = m_Client.CreateTransaction(1, out transactionID);
						if (task.ErrorCode != ErrorCode.Successful) {
							task.Exception = new Exception("CreateTransaction Error");
							task.TaskState = TaskState.Failed;
							return;
						}

						try {
							//获取同名文件列表并创建合适的名称
							{
								string fileName = System.IO.Path.GetFileName(file);
								string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
								string extension = System.IO.Path.GetExtension(fileName);
								// The folder's list is refreshed from the server so that name
								// collisions are checked against its current contents.
								folder.UpdateFileList();

								if (folder.FileList != null) {
									int index = 0;
									bool renamed = true;
									// The scan restarts after every rename, because the new name
									// can collide with an entry already passed. With "a.txt" and
									// "a (1).txt" both present, "a.txt" becomes "a (1).txt", then
									// "a (2).txt", and then no entry matches.
									while (renamed) {
										renamed = false;
										foreach (ClientFileInfo item in folder.FileList) {
											if (item.Name == fileName) {
												fileName = name + " (" + (++index) + ")" + extension;
												renamed = true;
												break;
											}
										}
									}
								}

								//加密文件名
								byte[] byteName = Encoding.UTF8.GetBytes(fileName);
								// The plaintext length is captured before encryption, as in the
								// move and rename methods.
								byte nameLength = (byte)byteName.Length;
								byteName = m_Client.EncryptAesData(byteName);

								//创建文件ServerInfo列表
								List<byte> list = new List<byte>();
								// Blob layout: the file length (8 bytes), the seed (4 bytes), one
								// zero byte, and the server count as a long (8 bytes). After that
								// come the ServerID and handle of each server, in list order.
								list.AddRange(BitConverter.GetBytes(fs.Length));
								list.AddRange(BitConverter.GetBytes(seed));
								list.Add(0);
								list.AddRange(BitConverter.GetBytes((long)serverList.Length));

								long[] handleList = new long[serverList.Length];
								DataClient[] clientList = new DataClient[serverList.Length];
								ClientFileServerInfo[] fileServerList = new ClientFileServerInfo[serverList.Length];

								for (int i = 0; i < serverList.Length; i++) {
									ClientServerInfo serverInfo = serverList[i];

									//拿到创建好的数据客户端
									DataClient dataClient = m_Client.GetDataClientByServerTypeID(serverInfo.ServerType.TypeID);
									clientList[i] = dataClient;

									//发送创建文件命令
									task.ErrorCode = dataClient.CreateFile("WP", serverInfo.ServerID, rand.GetPartSize(i), transactionID, out handleList[i]);
									// Each server gets a pre-sized file of rand.GetPartSize(i)
									// bytes inside the transaction. The returned handle goes into
									// both the blob and the local server list.
									fileServerList[i] = new ClientFileServerInfo(serverInfo, handleList[i]);
									if (task.ErrorCode != ErrorCode.Successful) {
										task.Exception = new Exception("CreateFile Error");
										task.TaskState = TaskState.Failed;
										return;
									}

									list.AddRange(BitConverter.GetBytes(serverInfo.ServerID));
									list.AddRange(BitConverter.GetBytes(handleList[i]));
								}

								//加密服务端列表
								ushort serverListLength = (ushort)list.Count;
								// serverListLength is the plaintext blob size, sent alongside the
								// encrypted blob in the same way as nameLength.
								byte[] encryptedServerList = m_Client.EncryptAesData(list.ToArray());

								//发送创建文件信息命令
								long newFileID;
								task.ErrorCode = m_Client.CreateFileInfo("WP", folder.ID, nameLength, byteName, serverListLength, encryptedServerList, transactionID, out newFileID);
								if (task.ErrorCode != ErrorCode.Successful) {
									task.Exception = new Exception("CreateFileInfo Error");
									task.TaskState = TaskState.Failed;
									return;
								}

								// This local record holds the seed and the server handles that a
								// later download needs. It is added to the folder only after the
								// submit succeeds.
								task.FileInfo = new ClientFileInfo() {
									CreationTime = DateTime.Now,
									EncryptionKey = "",
									Folder = folder,
									ID = newFileID,
									Length = fs.Length,
									Name = fileName,
									Seed = seed,
									ServerInfoList = fileServerList
								};

								// An empty file sends no data. Progress is set to 100 directly, so
								// the submit condition below still holds.
								if (fs.Length > 0) {
									BufferedStream fileFs = new BufferedStream(fs, 8 * 1024 * 1024);
									Buffer[] arrBuffer = new Buffer[clientList.Length];
									// One server-side write offset per server. Each part is
									// written sequentially from offset 0.
									long[] streamPosition = new long[clientList.Length];//记录当前缓存对应的流句柄的位置
									AutoResetEvent reset = new AutoResetEvent(false);
									long SendCount = 0;
									long SendCompletedCount = 0;
									object Lock = new object();
									object[] LockList = new object[clientList.Length];
									//循环读写文件
									for (int i2 = 0; i2 < arrBuffer.Length; i2++) {
										// Each buffer has room for 2 MiB plus rand.Max bytes. A
										// chunk of up to rand.Max bytes appended just below the 2
										// MiB flush threshold therefore stays in bounds.
										arrBuffer[i2] = new Buffer(i2, 2 * 1024 * 1024 + rand.Max);//分配缓存区
										LockList[i2] = new object();
									}
									{
										int currentIndex = 0;
										int random = 0;
										int length = clientList.Length;
										long position = 0;

										long fileLength = fs.Length;

										Debugger.Log(1, "", DateTime.Now + "->开始上传文件\r\n");
										// Round-robin over the servers. On each turn,
										// rand.Next(currentIndex) says how many of the next file
										// bytes belong to that server's part. The loop ends when
										// the whole file is read or the task leaves Running.
										while (position != fileLength && task.TaskState == TaskState.Running) {

											//获得随机数量
											random = rand.Next(currentIndex);
											//获取当前流缓存区
											Buffer buffer = arrBuffer[currentIndex];
											if (random != 0) {
												//将数据读入缓存区
												int readed = fileFs.Read(buffer.Data, buffer.Count, random);
												//可能流结束了
												if (random == readed) {
													// Position and Count advance only when the full
													// requested amount was read.
													position += random;
													buffer.Count += random;
												}
											}
											//当获取到完整数据取出数据
											if (buffer.Count >= 2 * 1024 * 1024 || (rand.IsRandomOver(currentIndex) && buffer.Count > 0)) {
												// A buffer is flushed when it holds at least 2 MiB,
												// or when this server's random sequence has ended
												// and data remains.
												lock (LockList[currentIndex]) {

													// The flushed buffer records the part offset its
													// bytes start at, and the offset then moves past
													// them. For example, a first flush of 2,100,000
													// bytes writes at 0 and the next flush writes at
													// 2,100,000.
													buffer.Position = streamPosition[currentIndex];
													streamPosition[currentIndex] += buffer.Count;

													// The write runs on another pool thread while
													// reading continues. The buffer object is handed
													// over as the work item's state, and a fresh buffer
													// replaces it below so the reader never touches data
													// being sent.
													ThreadPool.QueueUserWorkItem(obj => {
														Buffer queuedBuffer = obj as Buffer;
														// The same per-server lock guards the offset
														// bookkeeping on the reading side. It also lets only
														// one write per server run at a time.
														lock (LockList[queuedBuffer.Index]) {
															try {
																DataClient dataClient = clientList[queuedBuffer.Index];
																ClientServerInfo serverInfo = serverList[queuedBuffer.Index];

																//发送写入数据包
																Debugger.Log(1, "", "开始写入文件数据,服务器ID:" + serverInfo.ServerID + " 句柄:" + handleList[queuedBuffer.Index] + " 位置:" + queuedBuffer.Position + " 长度:" + queuedBuffer.Count + "\r\n");

																task.ErrorCode = dataClient.WriteFile("WP", serverInfo.ServerID, handleList[queuedBuffer.Index], queuedBuffer.Position, queuedBuffer.Count, stream => {
																	//发送缓存区的数据
																	for (int j = 0; j << 10 < queuedBuffer.Count; j++) {
																		if (task.TaskState == TaskState.Canceled) {
																			throw new OperationCanceledException();
																		}
																		// Data is sent in 1 KiB slices at offset j << 10 (j
																		// * 1024). A 2,500-byte buffer goes out as 1024,
																		// 1024 and 452 bytes, with a cancel check before
																		// each slice.
																		int bufferSize = Math.Min(1024, queuedBuffer.Count - (j << 10));
																		stream.Write(queuedBuffer.Data, j << 10, bufferSize);
																		long percent = 0;
																		// SendCount totals the bytes sent across all
																		// servers, so the percent reaches 100 only when
																		// every byte of the file has been sent.
																		lock (Lock) {
																			SendCount += bufferSize;
																			percent = (SendCount * 100) / fs.Length;
																			// Raised under the lock, so a stale lower percent
																			// never overwrites a later one.
																			if (percent > task.Progress) {
																				task.Progress = (int)percent;
																			}
																		}
																		// TransferLength is set without notification; the
																		// FileTransferTask timer publishes it.
																		task.TransferLength = SendCount;
																	}
																});
																if (task.ErrorCode != ErrorCode.Successful) {
																	throw new Exception("WriteFile Error");
																}
																// SendCompletedCount counts only bytes whose
																// WriteFile call returned success.
																lock (Lock) {
																	SendCompletedCount += queuedBuffer.Count;
																}

															}
															catch (OperationCanceledException) {
																// Cancellation only wakes the main thread. The
																// cancelled state itself stops the read loop and
																// prevents the submit.
																reset.Set();
															}
															catch (Exception ex) {
																task.Exception = ex;
																task.TaskState = TaskState.Failed;
																reset.Set();
															}
															finally {
																// The write that brings SendCompletedCount to
																// fileLength wakes the main thread, which waits
																// after the read loop only while the task is still
																// Running. Failure and cancel wake it too.
																if (SendCompletedCount == fileLength) {
																	reset.Set();
																	Debugger.Log(1, "", "写入完成通知.\r\n");
																}
															}
														}
													}, buffer);//将缓存去压入线程池进行写操作

													// Replacing the buffer leaves the queued one owned
													// by its writer thread alone.
													arrBuffer[currentIndex] = new Buffer(currentIndex, 2 * 1024 * 1024 + rand.Max);//分配缓存区

												}
											}

											//到达结尾回头
											if (++currentIndex == length) currentIndex = 0;

										}

										//等待结束指示
										if (task.TaskState == TaskState.Running) reset.WaitOne();
									}
								}
								else {
									task.Progress = 100;
								}
								Debugger.Log(1, "", "所有写入均完成\r\n");

								// The submit happens only with no exception, every byte sent
								// (Progress 100) and the task still Running. In any other case the
								// state stays non-Completed and the finally block revokes the
								// transaction.
								if (task.Exception == null && task.Progress == 100 && task.TaskState == TaskState.Running) {
									long uploadSize, downloadSize;
									task.ErrorCode = m_Client.SubmitTransaction(transactionID, out uploadSize, out downloadSize);
									if (task.ErrorCode != ErrorCode.Successful) {
										throw new Exception("SubmitTransaction Error");
									}

									//添加进文件夹
									folder.AddFile(task.FileInfo);

									fs.Dispose();

									task.TaskState = TaskState.Completed;
								}
							}
						}
						catch (Exception ex) {
							throw ex;
						}
					}
				}
				catch (Exception ex) {
					task.Exception = ex;
					task.TaskState = TaskState.Failed;
				}
				finally {
					//通知任务执行完毕
					if (task.TaskState != TaskState.Completed) {
						// Any ending other than Completed revokes an existing transaction. Errors
						// from the revoke are ignored so that Set is still reached.
						if (transactionID != 0) {
							//撤销文件系统事务
							try {
								m_Client.RevokeTransaction(transactionID);
							}
							catch { }
						}
					}
					task.Set();
				}
			});
			return task;
		}

		///<summary>
		/// 创建文件下载任务
		/// <param name="file">文件信息</param>
		/// <param name="path">文件存储的路径</param>
		/// <param name="state">用户状态对象</param>
		/// <returns>文件下载任务</returns>
		///</summary>
		public DownloadTask CreateDownloadFileTask(ClientFileInfo file, string path, object state) {
			DownloadTask task = new DownloadTask(file, path, state);
			task.TaskState = TaskState.Running;

			task.FileLength = file.Length;

			ThreadPool.QueueUserWorkItem(args => {
				try {
					// The same seed and the same constructor arguments as in the upload give the
					// same part sizes and the same chunk sequence, which is what lets the parts be
					// interleaved back into the file.
					RandomSplit rand = new RandomSplit(file.Seed, 1, 4, file.ServerInfoList.Length, file.Length);
					long downloaded = 0;
					// FileMode.Create creates the target or truncates an existing file at that
					// path.
					using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
						if (file.Length > 0) {
							BufferedStream writeFs = new BufferedStream(fs, 8 * 1024 * 1024);
							DataClient[] clientList = new DataClient[file.ServerInfoList.Length];

							for (int i = 0; i < file.ServerInfoList.Length; i++) {
								ClientFileServerInfo serverInfo = file.ServerInfoList[i];

								task.ErrorCode = m_Client.UpdateDataClient(serverInfo);
								if (task.ErrorCode != ErrorCode.Successful) {
									task.Exception = new Exception("UpdateDataClient Error");
									task.TaskState = TaskState.Failed;
									return;
								}
								DataClient dataClient = m_Client.GetDataClientByServerTypeID(serverInfo.ServerType.TypeID);
								Debug.Assert(dataClient != null);
								if (dataClient == null) {
									throw new Exception("ClientFileServerInfo Error");
								}
								long partLength;

								// Each part is opened by its stored handle before any reader
								// thread starts. A failure here stops the task before anything is
								// queued.
								task.ErrorCode = dataClient.OpenFile("WP", serverInfo.ServerID, serverInfo.Handle, out partLength);
								if (task.ErrorCode != ErrorCode.Successful) {
									task.Exception = new Exception("OpenFile Error");
									task.TaskState = TaskState.Failed;
									return;
								}

								clientList[i] = dataClient;
							}

							//循环读写文件
							List<byte>[] bufferList = new List<byte>[file.ServerInfoList.Length];
							for (int i2 = 0; i2 < file.ServerInfoList.Length; i2++) {
								bufferList[i2] = new List<byte>(8 * 1024 * 1024);
							}

							Buffer[] arrBuffer = new Buffer[file.ServerInfoList.Length];

							for (int i2 = 0; i2 < file.ServerInfoList.Length; i2++) {
								arrBuffer[i2] = new Buffer(i2, 2 * 1024 * 1024);
								// In this loop, Count means the bytes of Data already consumed.
								// Starting it at the full length makes the first request for each
								// server trigger a refill.
								arrBuffer[i2].Count = 2 * 1024 * 1024;//从开始下载时不阻塞
							}
							long ReadCount = 0;
							object Lock = new object();
							AutoResetEvent reset = new AutoResetEvent(false);
							long filelength = file.Length;

							for (int i2 = 0; i2 < file.ServerInfoList.Length; i2++) {

								int serverIndex = i2;

								// One reader thread per server. Its index is passed as the work
								// item's state.
								ThreadPool.QueueUserWorkItem(obj => {
									int index=(int)obj;

									ClientFileServerInfo serverInfo = file.ServerInfoList[index];
									DataClient dataClient = clientList[index];
									List<byte> buffer = bufferList[index];
									long position = 0;
									long length = 0;

									long partSize = rand.GetPartSize(index);
									while (task.TaskState == TaskState.Running) {
										// Backpressure: a reader fetches another chunk only while
										// its queue holds under 6 MiB; otherwise it sleeps 1 ms
										// and checks again.
										if (buffer.Count < 6 * 1024 * 1024) {
											Debugger.Log(1, "", DateTime.Now + "->开始下载数据,索引:" + index + " 当前数据量:" + buffer.Count + "\r\n");

											try {
												// Chunks are 2 MiB, and the last chunk is whatever
												// remains of the part. A 5,000,000-byte part is read
												// as 2,097,152, then 2,097,152, then 805,696 bytes.
												length = Math.Min(2 * 1024 * 1024, partSize - position);
												byte[] temp = new byte[length];
												// The callback reads exactly length bytes in 1 KiB
												// slices into temp. A short read throws
												// EndOfStreamException. When code is not Successful
												// the callback reads nothing, and the returned error
												// is raised below.
												task.ErrorCode = dataClient.ReadFile("WP", serverInfo.ServerID, serverInfo.Handle, position, length, (stream, code) => {
													//出错时没有数据可读
													if (code != ErrorCode.Successful) return;
													//接受指定字节
													for (int j = 0; j << 10 < length; j++) {
														if (task.TaskState == TaskState.Canceled) {
															throw new OperationCanceledException();
														}
														int bufferSize = Math.Min(1024, (int)length - (j << 10));
														if (stream.Read(temp, j << 10, bufferSize) != bufferSize) {
															throw new EndOfStreamException();
														}
														lock (Lock) {
															ReadCount += bufferSize;
															// Percent is computed from bytes read over all
															// servers, so it reaches 100 only after every part
															// is read; it is raised under the lock.
															long percent = (ReadCount * 100) / filelength;
															if (percent > task.Progress) {
																task.Progress = (int)percent;
															}
														}
														task.TransferLength = ReadCount;
													}
												});
												if (task.ErrorCode != ErrorCode.Successful) {
													throw new Exception("ReadFile Error");
												}

												position += length;

												// Locking the list itself matches the lock the main
												// loop holds when it copies from and trims the
												// queue.
												lock (buffer) {
													//压入队列
													buffer.AddRange(temp);
												}
												// Every appended chunk wakes the main loop, which
												// may be waiting for this or another queue to fill.
												reset.Set();
												//下载完成退出
												if (position == partSize) {

													Debugger.Log(1, "", DateTime.Now + "->所有数据均下载完成,索引:" + serverIndex + " 当前数据量:" + buffer.Count + "\r\n");
													return;
												}
											}
											catch (Exception ex) {
												// A failure marks the task Failed and signals. The
												// while condition then fails, so this reader exits.
												task.TaskState = TaskState.Failed;
												task.Exception = ex;
												reset.Set();
											}

										}
										else {
											Thread.Sleep(1);
										}
									}
									//取消时也唤醒等待数据的主循环
									reset.Set();
								}, i2);
							}

							{
								int currentIndex = 0;
								int random = 0;
								int length = file.ServerInfoList.Length;
								long bufferIndex;
								long[] posArr = new long[file.ServerInfoList.Length];

								long fileLength = file.Length;

								// The main loop replays the upload's round-robin. Each
								// rand.Next(currentIndex) value is the number of next bytes in the
								// output that come from that server's part.
								while (downloaded != fileLength && task.TaskState == TaskState.Running) {

									//获得随机数量
									random = rand.Next(currentIndex);

									if (random != 0) {
										Buffer buffer = arrBuffer[currentIndex];
										//获取当前流缓存区
										List<byte> currentStreamBuffer = bufferList[currentIndex];

										// bufferIndex is the number of bytes in Data not yet
										// consumed.
										bufferIndex = buffer.Data.Length - buffer.Count;
										//取得缓存区剩余空
										if (random > (int)bufferIndex) {
											//填充缓存区
											Array.Copy(buffer.Data, buffer.Count, buffer.Data, 0, (int)bufferIndex);

											Debugger.Log(1, "", DateTime.Now + "->等待数据,索引:" + currentIndex + " 当前数据量:" + currentStreamBuffer.Count + "\r\n");
											// Only the consumed space is refilled, and never past
											// the end of the part. posArr tracks how much of each
											// part has been pulled from its queue.
											int needRead = (int)Math.Min(buffer.Count, rand.GetPartSize(currentIndex) - posArr[currentIndex]);
											while (currentStreamBuffer.Count < needRead) {
												//等待数据
												reset.WaitOne();
												// A reader failure sets Exception and signals, and a
												// reader that stops on cancel signals too, ending the
												// wait here.
												if (task.Exception != null || task.TaskState != TaskState.Running) return;
											}
											Debugger.Log(1, "", DateTime.Now + "->开始拿数据,索引:" + currentIndex + " 当前数据量:" + currentStreamBuffer.Count + "\r\n");
											lock (currentStreamBuffer) {
												// The new bytes land right after the unconsumed
												// bytes that were moved to the front. After that,
												// Count is reset to 0 because unread data now starts
												// at index 0. For example, with 2 bytes left and
												// random 3, 2 old bytes sit at the front, fresh data
												// follows them, and 3 bytes are written from index
												// 0.
												currentStreamBuffer.CopyTo(0, buffer.Data, (int)bufferIndex, needRead);
												currentStreamBuffer.RemoveRange(0, needRead);
											}
											posArr[currentIndex] += needRead;
											buffer.Count = 0;
										}
										// random bytes are written from the current consumed
										// offset, and Count moves past them.
										writeFs.Write(buffer.Data, buffer.Count, random);
										downloaded += random;
										buffer.Count += random;
									}

									//到达结尾回头
									if (++currentIndex == length) currentIndex = 0;
								}


							}

							// Progress reaches 100 only when ReadCount equals the file length, so
							// this completes the task only after every part byte was received.
							if (task.Exception == null && task.Progress == 100 && task.TaskState == TaskState.Running) {
								writeFs.Flush();
								writeFs.Dispose();
								task.TaskState = TaskState.Completed;
							}
						}
						else {
							//创建空的文件
							fs.Dispose();

							//通知进度完成
							task.Progress = 100;
							// A zero-length file needs no servers; an empty file is created and
							// the task completes at once.
							task.TaskState = TaskState.Completed;
						}
					}
				}
				catch (Exception ex) {
					try {
						// The partially written file is deleted on failure. Any error from the
						// deletion is ignored so that the failure state is still recorded.
						File.Delete(path);
					}
					catch {
					}

					task.Exception = ex;
					task.TaskState = TaskState.Failed;
				}
				finally {
					//通知任务执行完毕
					task.Set();
				}
			});

			return task;
		}

	}
}
