/*
 * Loads, edits and saves a record template kept as an INI file: a Template section with a field
 * count and description, then sections Field1, Field2 and so on. Fields sit end to end, each
 * offset being the sum of the widths before it, so Size is the last field's offset plus width.
 * Name lookups use a dictionary keyed on upper-cased names that is built on first use and set to
 * null by every Load, Clear, Add and AddRange, so it is rebuilt from the current list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Privifen.V7000.INI;

namespace Privifen.V7000.ITF
{
	public class V7K_ITF_READER
	{
        List<V7K_ITF_Item> itemList;
        IIniFile iniFile;
        public string Description { get; set; }
        /// <summary>
        /// Wraps the live list on each call, so the view reflects later changes but cannot make
        /// them.
        /// </summary>
        public ReadOnlyCollection<V7K_ITF_Item> Items
        {
            get
            {
                return new ReadOnlyCollection<V7K_ITF_Item>(itemList);
            }
        }

        public string Filename
        {
            get { return iniFile.Filename; }
            private set { iniFile.Filename = value; }
        }

        /// <summary>
        /// Size example: widths 5, 3 and 10 give offsets 0, 5 and 8 and a size of 18; an empty
        /// template has size 0.
        /// </summary>
        public int Size
        {
            get
            {
                int size = 0;
                if (Items != null && Items.Count > 0)
                {
                    int lastIndex = Items.Count - 1;
                    size = Items[lastIndex].Offset + Items[lastIndex].Length;
                }
                return size;
            }
        }


		public V7K_ITF_READER()
		{
            itemList = new List<V7K_ITF_Item>();
            iniFile = new IniFile(String.Empty);
            dictionary = null;
        }

		public V7K_ITF_READER(string filename)
			:this() // call default constructor first
		{
			Load(filename);
		}
		
		/// <summary>
		/// On any exception the items read so far are kept and the error is only traced; the
		/// finally block still drops the dictionary.
		/// </summary>
		public void Load(string filename)
		{
			try
			{
                itemList.Clear();
                iniFile.Filename = filename;
				int nNumItems = iniFile.ReadInteger("Template", "NumFields");
                Description = iniFile.ReadString("Template", "Description");
				int offset = 0;

				for(int i=0; i< nNumItems; ++i)
				{
					string section = String.Format("Field{0}", i+1);
                    V7K_ITF_Item currentItem = V7K_ITF_Item.Load(iniFile, section, offset);
                    // Offsets are not read from the file but accumulated from widths, so resizing
                    // or reordering a section shifts every later field.
                    offset += currentItem.Length;
                    itemList.Add(currentItem);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
            finally
            {
                dictionary = null;
            }
		}

        public void Save()
        {
            // The file is deleted first so Field sections beyond the new count do not survive from
            // an earlier, longer template.
            File.Delete(Filename);
            iniFile.Write("Template", "NumFields", itemList.Count);
            iniFile.Write("Template", "Description", Description);
            for (int i = 0; i < itemList.Count; ++i)
            {
                string section = String.Format("Field{0}", i + 1);
                if (itemList[i] != null)
                {
                    itemList[i].Write(iniFile, section);
                }
            }
        }

        public void Save(string filename)
        {
            Filename = filename;
            Save();
        }

        Dictionary<string, V7K_ITF_Item> dictionary;
        /// <summary>
        /// Keys are upper-cased with the invariant culture for case-insensitive lookups, and with
        /// duplicate names the first item wins. A failure leaves the dictionary null, so the next
        /// lookup retries the build.
        /// </summary>
        private void BuildDictionary()
        {
            try
            {
                dictionary = new Dictionary<string, V7K_ITF_Item>(itemList.Count);
                foreach (var item in itemList)
                {
                    var key = item.Name.ToUpper(CultureInfo.InvariantCulture);
                    V7K_ITF_Item foundItem = null;
                    if (dictionary.TryGetValue(key, out foundItem) == false)
                    {
                        dictionary.Add(key, item);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                dictionary = null;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the name is absent; TryFind is the non-throwing form.
        /// </summary>
        public V7K_ITF_Item Find(string strName)
        {
            if (dictionary == null)
            {
                BuildDictionary();
            }
            V7K_ITF_Item item;
            if (dictionary != null && dictionary.TryGetValue(strName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), out item))
            {
                return item;
            }
            
            throw new ArgumentException("Did not find name that matched!");
        }

        public bool TryFind(string strName, out V7K_ITF_Item foundItem)
        {
            if (dictionary == null)
            {
                BuildDictionary();
            }
            if (dictionary != null && dictionary.TryGetValue(strName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), out foundItem))
            {
                return true;
            }
            foundItem = null;
            return false;
        }
        
        /// <summary>
        /// Linear scan over names of the form T.table.row.column, with table and column compared
        /// case-insensitively; the row part is compared as a number, so T.Stats.01.Name matches row
        /// 1, while a non-numeric row part in a matching table throws FormatException.
        /// </summary>
        public V7K_ITF_Item Find(string strTable, int nRow, string strColumn)
        {
			foreach(V7K_ITF_Item it in itemList)
			{
                string[] parts = it.Name.Split('.');
				if( (parts != null) 
                    && (parts.Length == 4)
                    && parts[0].Equals("T", StringComparison.OrdinalIgnoreCase) 
                    && parts[1].Equals(strTable, StringComparison.OrdinalIgnoreCase) 
					&& Convert.ToInt32(parts[2]) == nRow
					&& parts[3].Equals(strColumn, StringComparison.OrdinalIgnoreCase) 
					)
				{	// found a match
					return it;
				}
            }
            throw new Exception("Did not find table item that matched!");
        }


        /// <summary>
        /// Dictionary lookup on the exact text T.table.row.column, so unlike the integer overload
        /// the row must be written as in the template: "1" does not find T.Stats.01.Name.
        /// </summary>
        public V7K_ITF_Item Find(string table, string row, string column)
        {
            if (dictionary == null)
            {
                BuildDictionary();
            }
            if (dictionary != null)
            {
                var key = string.Format("T.{0}.{1}.{2}", table, row, column);
                V7K_ITF_Item item;
                if (dictionary.TryGetValue(key.ToUpper(CultureInfo.InvariantCulture), out item))
                {
                    return item;
                }
            }

            throw new Exception("Did not find table item that matched!");
        }
        
        /// <summary>
        /// Adds the widths of the first row of the table found in list order and stops at the first
        /// item of that table with another row number; items of other tables in between are
        /// skipped. Example: T.S.1.A width 3, T.S.1.B width 4, then T.S.2.A gives 7.
        /// </summary>
        public int GetTableRowSize(string strTable)
		{
			int nRowSize = 0;
            string szRows = null;
			foreach(V7K_ITF_Item it in itemList)
			{
                string[] parts = it.Name.Split('.');
                if ((parts != null)
                    && (parts.Length == 4)
                    && parts[0].Equals("T", StringComparison.OrdinalIgnoreCase) 
                    && parts[1].Equals(strTable, StringComparison.OrdinalIgnoreCase) 
                    )
				{   // found a matching table
                    if (szRows == null || szRows.Length < 1)
                    {
                        szRows = parts[2];
                    }
                    if (szRows != parts[2])
                    {   // found - no need to look further
                        break;
                    }
					nRowSize += it.Length;
				}
			}
			return nRowSize;
        }

        public string[] GetNameList()
        {
            List<string> names = new List<string>();
            foreach (V7K_ITF_Item item in itemList)
            {
                names.Add(item.Name);
            }
            return names.ToArray();
        }
        
        /// <summary>
        /// This will LOSE all data that is prsent in the list.
        /// This function is called before cloning a list
        /// </summary>
        public void Clear()
        {
            itemList.Clear();
            dictionary = null;
        }

        /// <summary>
        /// This will ADD a single item to the current list
        /// This does NOT do ouput checks (such as justified text longer than length, etc.)
        /// This function is called by adding a row of data that is passed in by UI
        /// </summary>
        /// <param name="item">Double check the data in the item BEFORE calling this function</param>
        public void Add(V7K_ITF_Item item)
        {
            //calc the offset before inserting the item
            int lastOffset = 0;
            // The new item goes right after the current last one: with a last item at offset 8 and
            // width 10 it lands at 18.
            int lastIndex = itemList.Count - 1;
            if (lastIndex >= 0)
            {
                V7K_ITF_Item lastItem = itemList[lastIndex];
                lastOffset = lastItem.Offset + lastItem.Length;
            }

            // A copy is stored, built through the public constructor, so the caller's object is
            // not kept and Justify and SampleText are normalised by the setters.
            V7K_ITF_Item newItem = new V7K_ITF_Item(item.Name, lastOffset, item.Length, item.Justify, item.SampleText);
            itemList.Add(newItem);
            dictionary = null;
        }

        /// <summary>
        /// This will ADD an item to the CURRENT list
        /// The current itemList, must be empty or already setup with items complete (warning cannot check if it should be)
        /// This does NOT do ouput checks (such as justified text longer than length, etc.)
        /// This function is called by when populating the itemList from a File.
        /// </summary>
        /// <param name="items">Double check the data in item is VALID</param>
        public void AddRange(V7K_ITF_Item[] items)
        {
            // Same placement as Add, but the running offset advances by each item's width, so the
            // batch stays contiguous.
            int lastOffset = 0;
            int lastIndex = itemList.Count - 1;
            if (lastIndex >= 0)
            {
                V7K_ITF_Item lastItem = itemList[lastIndex];
                lastOffset = lastItem.Offset + lastItem.Length;
            }

            foreach (var item in items)
            {
                V7K_ITF_Item newItem = new V7K_ITF_Item(item.Name, lastOffset, item.Length, item.Justify, item.SampleText);
                itemList.Add(newItem);
                lastOffset += item.Length;
            }
            dictionary = null;
        }
    }
}
