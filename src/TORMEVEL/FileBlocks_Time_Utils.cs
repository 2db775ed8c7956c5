/*
 * Writes and reads one binary container of numbered data blocks. FileBlocks_Writer collects blocks
 * and emits a magic int, the header length, a header of block count and lengths, and then all
 * block bodies. FileBlocks reads that layout back through a FileBlocks_Loader it creates on
 * demand: first the 8-byte prefix, then the header, from which it computes each block's file
 * offset, then block 0, which holds a signature. Callers use block indices from 1 upward.
 */
using LiteNetLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class FileBlocks_Writer
{
	private NetDataWriter itemsContent = new NetDataWriter();
	List<Item> items = new List<Item>();
	internal struct Item
	{
		internal int length;
	}
	/// <summary>
	/// Block 0 is always the signature block, so the first block a caller adds gets index 1.
	/// </summary>
	internal FileBlocks_Writer()
	{
		var writer = new NetDataWriter();
		writer.Put((int)11223344);
		writer.Put("MapPro_FileBlocks");
		AddFileBlock(writer, null);
	}

	internal int AddFileBlock(NetDataWriter add_data, string info_name)
	{
		Item item;
		item.length = add_data.Length;
		items.Add(item);
		itemsContent.PutData(add_data);
		// Index of the block just added, as FileBlocks.LoadFileByIndex expects it.
		return items.Count - 1;
	}

	internal int AddFileBlock(NetDataReader data, int len, string info_name)
	{
		Item item;
		item.length = len;
		items.Add(item);
		itemsContent.PutData(data, len);
		data.SetRelativePos(0);
		return items.Count - 1;
	}

	/// <summary>
	/// Layout: int 112233, int header size, the header (an int count followed by one int length per
	/// block), then all block bodies back to back in the order they were added.
	/// </summary>
	public byte[] GetResultDataBytes()
	{
		var writer_head = new NetDataWriter();
		writer_head.Put((int)items.Count);
		foreach (Item item in items)
		{
			writer_head.Put((int)item.length);
		}

		var resultWriter = new NetDataWriter();
		resultWriter.Put((int)112233);
		resultWriter.Put((int)writer_head.Length);
		resultWriter.PutData(writer_head);
		resultWriter.PutData(itemsContent);
		return resultWriter.CopyData();
	}
}

internal class FileBlocks
{
	private string fileName;

	FileBlocks_File.FileBlocks_Loader loader;

	internal struct Item
	{
		internal int file_offset;
		internal int length;
	}

	internal int itemsCount { get { return items.Count; } }
	List<Item> items = new List<Item>();

	/// <summary>
	/// Reads three parts in order, each through its own file view: the 8-byte prefix, the header,
	/// and block 0. If the magic number is wrong it logs and stops, leaving items empty, so every
	/// later index is out of range.
	/// </summary>
	public FileBlocks(string path)
	{
		fileName = path;
		FileBlocks_File fileBlocksFile = GetOrCreateFile(0, 8);
		NetDataReader data = fileBlocksFile.WaitLoading();
		int check = data.ReadInt32();
		if (check != 112233)
		{
			Debug.LogError("MapPro_FileBlocksReader load fail, check != 112233, check = " + check);
			return;
		}
		// UserDataSize of the 8-byte prefix read is the header's start offset.
		int offset = data.UserDataSize;
		int len = data.ReadInt32();
		fileBlocksFile.Reset();

		fileBlocksFile = GetOrCreateFile(offset, len);
		LoadItems(fileBlocksFile, offset);
		fileBlocksFile.Reset();

		fileBlocksFile = LoadFileByIndexImp(0);
		CheckFirstFile(fileBlocksFile);
		fileBlocksFile.Reset();
	}

	internal void Destroy()
	{
		loader?.Destroy();
		loader = null;
	}
	private void CheckFirstFile(FileBlocks_File fileBlocksFile)
	{
		NetDataReader data = fileBlocksFile.WaitLoading();
		int check1 = data.ReadInt32();
		if (check1 != 11223344)
		{
			Debug.LogError("Fail to CheckFirstFile - int, cur: " + check1 + " must be: " + 11223344);
			return;
		}
		string check2 = data.ReadString(100);
		if (check2 != "MapPro_FileBlocks")
		{
			Debug.LogError("Fail to CheckFirstFile - str, cur: '" + check2 + "' must be: '" + "MapPro_FileBlocks'");
			return;
		}
	}

	internal FileBlocks_File LoadFileByIndex(int idx, FileBlocks_File.IEventComplete eventComplete = null)
	{
		CheckFileIndex(idx);
		// Index 0 is the signature block, and it and out-of-range indices get an empty view at
		// offset 0 with length 0; CheckFileIndex only logs.
		if (idx <= 0 || idx >= items.Count)
		{
			return GetOrCreateFile(0, 0, eventComplete);
		}
		return LoadFileByIndexImp(idx, eventComplete);
	}

	private void CheckFileIndex(int idx)
	{
		if (idx == 0)
			Debug.LogError("LoadFileByIndex fail, because idx == 0, must be > 0. itemsCount: " + items.Count);
		if (idx < 0)
			Debug.LogError("LoadFileByIndex fail, because idx < 0, must be > 0 && < " + items.Count);
		if (idx >= items.Count)
		{
			Debug.LogError("MapPro_FileBlockReader.LoadFileByIndex idx over items count. idx: " + idx + " itemsCount: " + items.Count);
		}
	}

	private FileBlocks_File LoadFileByIndexImp(int idx, FileBlocks_File.IEventComplete eventComplete = null)
	{
		FileBlocks_File result = null;
		if (idx < 0 || idx >= items.Count)
		{
			Debug.LogError("MapPro_FileBlockReader.LoadFileByIndex wrong idx: " + idx + " itemsCount: " + items.Count);
			result = GetOrCreateFile(0, 0, eventComplete);
		}
		else
		{
			Item item = items[idx];
			result = GetOrCreateFile(item.file_offset, item.length, eventComplete);
		}
		return result;
	}

	/// <summary>
	/// Block bodies start after the prefix and the header, and each block follows the previous one.
	/// Example: the prefix takes bytes 0 to 8, and a header with count 3 and lengths 30, 10, 20 is
	/// 16 bytes, so the offsets are 24, 54 and 64.
	/// </summary>
	private void LoadItems(FileBlocks_File fileBlocksFile, int contentOffset)
	{
		NetDataReader data = fileBlocksFile.WaitLoading();
		int count = data.ReadInt32();
		items = new List<Item>(capacity: count);
		contentOffset += data.UserDataSize;
		for (int i = 0; i < count; i++)
		{
			Item item;
			item = new Item();
			item.length = data.ReadInt32();

			item.file_offset = contentOffset;
			items.Add(item);
			contentOffset += item.length;
		}
	}

	/// <summary>
	/// Uses loader directly, so it needs the loader the constructor created and must not be called
	/// after Destroy; invalid indices return null.
	/// </summary>
	public NetDataReader GetFileBytes(int idx)
	{
		CheckFileIndex(idx);
		if (idx <= 0 || idx >= items.Count)
			return null;
		Item item = items[idx];
		return loader.GetMainThreadBytes(item.file_offset, item.length);
	}

	/// <summary>
	/// Creates the loader for fileName on first use, including after Destroy.
	/// </summary>
	public FileBlocks_File GetOrCreateFile(int offset, int size, FileBlocks_File.IEventComplete eventComplete = null)
	{
		if (loader == null)
		{
			loader = new FileBlocks_File.FileBlocks_Loader(fileName);
		}
		return loader.GetOrCreateFile(offset, size, eventComplete);
	}

	public string GetActiveLoadersInfo()
	{
		return "FileBlocks_Loaded: " + FileBlocks_File.countLoaded + "\n" +
			loader?.GetActiveLoadersInfo();
	}
}
