/*
 * Reads byte ranges of one streaming-asset file, either synchronously or on one background thread
 * per loader that fills reusable buffers. GetOrCreateFile hands out a request, pooled or new, and
 * Init puts it in the wait queue of the first memory group whose buffer is large enough. The
 * loader thread takes requests from the groups in list order, reads each into a free MemItem and
 * marks it done. Finished requests that have a callback collect in a static list, which
 * ApplyCompleteEvents reports on the caller's thread. Reset releases the buffer and pools the
 * object, and one static lock guards all of this shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LiteNetLib.Utils;
using UnityEngine;
using UnityEngine.Profiling;

public class FileBlocks_File: LinkedListMyNode
{
	/// <summary>
	/// One lock shared by every request and every loader, including the loader thread; queues,
	/// reference counts and done flags only change while it is held.
	/// </summary>
	private static readonly object lock_obj = new object();

	/// <summary>
	/// Pool of reset requests that GetOrCreateFile reuses; Reset adds a request back only when its
	/// loader uses threading.
	/// </summary>
	internal static LinkedListMy<FileBlocks_File> cached;
	/// <summary>
	/// Starts true so a new object counts as reset; Init clears it, and a second Reset is refused
	/// with an error.
	/// </summary>
	private        bool                           isReseted = true;
	private        string                         fileName;
	private        int                            offset;
	private        int                            size;

	private                 bool                                                         _isDone;

	public static int countLoaded
	{
		get
		{
			lock (FileBlocks_File.lock_obj)
			{
				return FileBlocks_File.completeLoading_Th2.Count;
			}
		}
	}

	internal bool isDone
	{
		get
		{
			lock (lock_obj)
			{
				return _isDone;
			}
		}
	}

	private                 FileBlocks_File.FileBlocks_Loader.MemGroup                   useGroup;
	private                 FileBlocks_File.FileBlocks_Loader.MemItem                    usedMemItem;
	private                 FileBlocks_File.FileBlocks_Loader                            loader;
	private                 FileBlocks_File.IEventComplete                               eventComplete;
	/// <summary>
	/// Finished requests that have a callback; MakeDone adds to it, possibly on the loader thread,
	/// and ApplyCompleteEvents reads it.
	/// </summary>
	private static          List<FileBlocks_File>                                        completeLoading_Th2 = new List<FileBlocks_File>();
	/// <summary>
	/// Snapshot copy, so the callbacks run outside the lock.
	/// </summary>
	private static readonly List<FileBlocks_File>                                        tmp                 = new List<FileBlocks_File>();

	private void Init(int set_offset, int set_size, FileBlocks_File.FileBlocks_Loader setLoader,
		FileBlocks_File.IEventComplete setEventComplete = null)
	{
		loader        = setLoader;
		isReseted     = false;
		this.offset   = set_offset;
		this.size     = set_size;
		eventComplete = setEventComplete;
		// The fields must be set before MakeDone, which reads eventComplete to decide whether to
		// queue the callback. Without threading, data is read on demand, so the request is done at
		// once.
		if (!loader.useThreading)
		{
			MakeDone();
			return;
		}

		this.useGroup = this.loader.FindMemGroup(this.size);
		if (this.useGroup == null)
		{
			Debug.LogError("MapPro_LoadFile not found group, for size: " + size);
		}
		else
		{
			lock (lock_obj)
			{
				this.useGroup.activeFileLoaders++;
				this.useGroup.totalAccesCount++;
				this.useGroup.waitLoading.Add(this);
			}
		}

		loader.StartThreadLoadingIfNeed(this);
	}

	/// <summary>
	/// Returns null while not done. In threaded mode the reader belongs to the shared MemItem and
	/// is bounded to the first size bytes, so it is only good until Reset gives the item to another
	/// request.
	/// </summary>
	internal NetDataReader GetNetReader()
	{
		if (!isDone)
		{
			Debug.LogError("call GetNetReader, but isDone false");
			return null;
		}

		if (!loader.useThreading)
		{
			return loader.GetMainThreadBytes(offset, size);
		}

		return usedMemItem?.GetBuffer(size);
	}


	/// <summary>
	/// Takes the request out of its group's wait queue, drops its buffer reference, removes any
	/// pending callback and, in threaded mode, returns the object to the pool.
	/// </summary>
	internal void Reset()
	{
		lock (lock_obj)
		{
			if (isReseted)
			{
				Debug.LogError("FileBlocks_File - Already Reseted");
				return;
			}

			isReseted = true;
			if (useGroup != null)
			{
				useGroup.activeFileLoaders--;
				useGroup.waitLoading.Remove(this);
			}

			if (usedMemItem != null)
			{
				usedMemItem.ChangeRefCount(false);
				// Clearing cur_file makes the loader thread skip MakeDone if it is still reading
				// into this item.
				usedMemItem.cur_file = null;
				usedMemItem          = null;
			}

			if (_isDone &&
			    eventComplete != null)
			{
				completeLoading_Th2.Remove(this);
			}

			this._isDone       = false;
			this.eventComplete = null;
			if (loader.useThreading)
			{
				cached?.Add(this);
			}

			loader = null;
		}
	}

	/// <summary>
	/// Blocks the caller, polling every 5 ms. It returns null at once if the request has no group;
	/// requests without threading are already done and skip the loop.
	/// </summary>
	public NetDataReader WaitLoading()
	{
		while (!isDone)
		{
			if (this.useGroup == null)
			{
				return null;
			}

			Thread.Sleep(5);
		}

		return GetNetReader();
	}

	/// <summary>
	/// Runs its body once; later calls return without queueing the callback again.
	/// </summary>
	private void MakeDone()
	{
		lock (lock_obj)
		{
			if (_isDone)
			{
				return;
			}

			_isDone = true;
			if (eventComplete != null)
			{
				completeLoading_Th2.Add(this);
			}
		}
	}

	/// <summary>
	/// Entries leave completeLoading_Th2 only in Reset, so a request that is not reset is reported
	/// again on every call.
	/// </summary>
	internal static void ApplyCompleteEvents()
	{
		lock (FileBlocks_File.lock_obj)
		{
			FileBlocks_File.tmp.Clear();
			foreach (FileBlocks_File file in FileBlocks_File.completeLoading_Th2)
			{
				FileBlocks_File.tmp.Add(file);
			}
		}

		foreach (var file in FileBlocks_File.tmp)
		{
			file.eventComplete?.FileBlock_CompleteLoadEvent(file);
		}

		FileBlocks_File.tmp.Clear();
	}

	internal interface IEventComplete
	{
		void FileBlock_CompleteLoadEvent(FileBlocks_File file);
	}

	internal class FileBlocks_Loader
	{
		private object lock_obj => FileBlocks_File.lock_obj;
		private List<FileBlocks_File.FileBlocks_Loader.MemGroup> memGroups;
		private Thread                                           thread_load;
		private string                                           fileName;
		private CancellationTokenSource                          cancellation;
		public  bool                                             useThreading;
		private byte[]                                           fullFile;

		/// <summary>
		/// Fixed buffer reused across reads. isUsed counts holders: TryTakeOne adds one for the
		/// read and TryTakeLoading one for the request, so the item is free again only after the
		/// loader thread and Reset have both released it.
		/// </summary>
		internal class MemItem
		{
			internal byte[] bytes;

			internal NetDataReader buff;

			internal                  int               isUsed;
			public                    int               cur_file_offset;
			public                    int               cur_file_size;
			public                    FileBlocks_File   cur_file;

			public MemItem(int set_len)
			{
				this.bytes = new byte[set_len];
				this.buff  = new NetDataReader(this.bytes);
			}

			public void ChangeRefCount(bool isPluOne)
			{
				this.isUsed += isPluOne
					? 1
					: -1;
			}

			public NetDataReader GetBuffer(int len)
			{
				this.buff.SetSource(this.bytes, 0, len);
				return buff;
			}
		}

		/// <summary>
		/// len is in bytes: MemGroup(10, 5) gives five buffers of 10240 bytes. Requests wait first
		/// in, first out.
		/// </summary>
		internal class MemGroup
		{
			internal  int                                      len;
			public    List<FileBlocks_File>                    waitLoading = new List<FileBlocks_File>();
			internal  List<FileBlocks_File.FileBlocks_Loader.MemItem> usedMem;
			public    int                                      activeFileLoaders;
			public    uint                                     totalAccesCount;

			public MemGroup(int set_len, int count)
			{
				this.len = set_len * 1024;
				usedMem  = new List<FileBlocks_File.FileBlocks_Loader.MemItem>(count);
				for (var i = 0; i < count; i++)
				{
					usedMem.Add(new FileBlocks_File.FileBlocks_Loader.MemItem(this.len));
				}
			}

			private FileBlocks_File.FileBlocks_Loader.MemItem TryTakeOne()
			{
				foreach (FileBlocks_File.FileBlocks_Loader.MemItem item in usedMem)
				{
					if (item.isUsed == 0)
					{
						item.isUsed++;
						return item;
					}
				}

				return null;
			}

			/// <summary>
			/// The loader thread calls this under the lock. It returns null when nothing waits or
			/// every buffer is held, and the request then stays queued.
			/// </summary>
			public FileBlocks_File.FileBlocks_Loader.MemItem TryTakeLoading()
			{
				if (waitLoading.isEmpty())
				{
					return null;
				}

				var item = TryTakeOne();
				if (item != null)
				{
					var loadFile = waitLoading[0];
					waitLoading.RemoveAt(0);
					loadFile.usedMemItem = item;
					// Reset drops this reference; the loader thread drops the one from TryTakeOne
					// after reading.
					item.ChangeRefCount(true);
					item.cur_file_offset = loadFile.offset;
					item.cur_file_size   = loadFile.size;
					item.cur_file        = loadFile;
					return item;
				}

				return null;
			}
		}

		/// <summary>
		/// In play mode it sets up groups of 2, 10, 20 and 100 KB with 10, 5, 2 and 1 buffers;
		/// otherwise it reads the whole file once for synchronous slicing.
		/// </summary>
		internal FileBlocks_Loader(string setFileName)
		{
			fileName = setFileName;
			BetterStreamingAssets.Initialize();
			this.useThreading = Application.isPlaying;
			if (useThreading)
			{
				this.memGroups = new List<FileBlocks_File.FileBlocks_Loader.MemGroup>()
				{
					new FileBlocks_File.FileBlocks_Loader.MemGroup(2, 10)
					, new FileBlocks_File.FileBlocks_Loader.MemGroup(10, 5)
					, new FileBlocks_File.FileBlocks_Loader.MemGroup(20, 2)
					, new FileBlocks_File.FileBlocks_Loader.MemGroup(100, 1)
				};
			}
			else
			{
				fullFile = BetterStreamingAssets.ReadAllBytes(setFileName);
			}
		}

		~FileBlocks_Loader()
		{
			Destroy();
		}

		/// <summary>
		/// Cancels the thread and waits up to 300 ms for it to clear thread_load, logging an error
		/// if it doesn't; it returns at once if no thread was started.
		/// </summary>
		internal void Destroy()
		{
			if (cancellation == null)
			{
				return;
			}
			this.cancellation.Cancel();
			var wait_work = nTime.Cur;
			while (wait_work.Ms < 300)
			{
				lock (lock_obj)
				{
					if (this.thread_load == null)
					{
						return;
					}

					Thread.Sleep(5);
				}
			}

			Debug.LogError("FileBlocks_Loader. Fail to stop thread");
		}

		/// <summary>
		/// Starts at most one reader thread per loader. If the file is missing, the request is
		/// marked done without an item, so waiters don't block and GetNetReader returns null.
		/// </summary>
		internal void StartThreadLoadingIfNeed(FileBlocks_File fileBlocksFile)
		{
			lock (lock_obj)
			{
				if (this.thread_load == null)
				{
					if (BetterStreamingAssets.FileExists(this.fileName))
					{
						this.cancellation = new CancellationTokenSource();
						this.thread_load  = new Thread(ThreadLoading);
						this.thread_load.Start();
					}
					else
					{
						Debug.LogError($"FileNotExits: {this.fileName}");
						fileBlocksFile.MakeDone();
					}
				}
			}
		}

		
		internal string GetActiveLoadersInfo()
		{
			var res = "";
			foreach (FileBlocks_File.FileBlocks_Loader.MemGroup group in this.memGroups)
			{
				res += group.len / 1024 + " kb, Active: " + group.activeFileLoaders + " / " + group.usedMem.Count + " Access: " + group.totalAccesCount + " \n";
			}

			return res;
		}

		/// <summary>
		/// The file is read outside the lock. When idle, the sleep starts at 2 ms and grows by 1 ms
		/// per empty poll up to 10 ms, then drops back to 2 ms after a read.
		/// </summary>
		private void ThreadLoading()
		{
			try
			{
				CancellationToken token = cancellation.Token;
				using (Stream stream = BetterStreamingAssets.OpenRead(this.fileName))
				{
					var wait_time = 2;
					while (!token.IsCancellationRequested)
					{
						FileBlocks_File.FileBlocks_Loader.MemItem task_for_load = GetTaskForLoad();
						if (task_for_load != null)
						{
							stream.Seek(task_for_load.cur_file_offset, SeekOrigin.Begin);
							stream.Read(task_for_load.bytes, 0, task_for_load.cur_file_size);
							lock (lock_obj)
							{
								// While reading, the request may have been reset or given another
								// item, so it is marked done only if it still owns this one.
								if (task_for_load.cur_file != null &&
								    ReferenceEquals(task_for_load.cur_file.usedMemItem, task_for_load))
								{
									task_for_load.cur_file.MakeDone();
								}

								task_for_load.ChangeRefCount(false);
							}

							wait_time = 2;
						}
						else
						{
							Thread.Sleep(wait_time);
							wait_time = Math.Min(wait_time + 1, 10);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("MapPro_LoadFile loading thread exception: " + ex);
			}

			// Clearing these lets Destroy see that the thread has ended and lets
			// StartThreadLoadingIfNeed start a new one.
			lock (lock_obj)
			{
				cancellation = null;
				thread_load  = null;
			}

			Profiler.EndThreadProfiling();
		}

		/// <summary>
		/// Groups are polled in list order, so groups with smaller buffers are served first.
		/// </summary>
		private FileBlocks_File.FileBlocks_Loader.MemItem GetTaskForLoad()
		{
			lock (lock_obj)
			{
				foreach (FileBlocks_File.FileBlocks_Loader.MemGroup group in this.memGroups)
				{
					FileBlocks_File.FileBlocks_Loader.MemItem task = group.TryTakeLoading();
					if (task != null)
					{
						return task;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first group whose len is at least size. Larger sizes add a one-buffer group:
		/// size 300000 gives MemGroup(300000*2/1024+1 = 586, 1), which is 600064 bytes.
		/// </summary>
		internal FileBlocks_File.FileBlocks_Loader.MemGroup FindMemGroup(int size)
		{
			foreach (FileBlocks_File.FileBlocks_Loader.MemGroup group in memGroups)
			{
				if (size <= group.len)
				{
					return group;
				}
			}

			Debug.LogError("FileBlocks. Not Found MemGroup for size: " + size);
			lock (lock_obj)
			{
				memGroups.Add(new FileBlocks_File.FileBlocks_Loader.MemGroup(size * 2 / 1024 + 1, 1));
			}

			return memGroups.Last_NoAlloc();
		}

		public FileBlocks_File GetOrCreateFile(int offset, int size1, FileBlocks_File.IEventComplete eventComplite)
		{
			FileBlocks_File file = null;
			if (cached != null &&
			    cached.NotEmpty && useThreading)
			{
				file = cached.TakeFirst();
			}

			if (file == null)
			{
				file = new FileBlocks_File();
			}

			file.Init(offset, size1, this, eventComplite);
			return file;
		}


		/// <summary>
		/// When fullFile is loaded it is sliced; otherwise every call opens the file and reads size
		/// bytes into a new array. Returns null if the read throws.
		/// </summary>
		public NetDataReader GetMainThreadBytes(int offset, int size)
		{
			if (useThreading && !Application.isEditor)
			{
				Debug.LogError("Call GetMainThreadBytes, but useSecondThread == true");
			}

			if (fullFile != null)
			{
				return new NetDataReader(fullFile, offset, offset + size);
			}
			try
			{
				byte[] from = new byte[size];
				using (Stream stream = BetterStreamingAssets.OpenRead(this.fileName))
				{
					stream.Seek(offset, SeekOrigin.Begin);
					stream.Read(from, 0, from.Length);
				}

				return new NetDataReader(from);
			}
			catch (Exception ex)
			{
				Debug.LogError("GetMainThreadBytes error: " + ex);
			}

			return null;
		}
	}
}
