/*
 * Keeps a fixed-width text record laid out by an ITF template and tracks the smallest range of
 * characters changed since the last ClearUpdate. UpdateData resolves a field name to a template
 * item, pads or cuts the text to the item's width, copies it in at the item's offset, widens the
 * changed range and raises UpdateDataEvent. Reads slice a cached string copy of the buffer, which
 * each write, load and ClearUpdate discards. Buffer, range and cache share one lock, and the range
 * is emptied only by ClearUpdate.
 */
using System;
using System.Linq;
using System.Text;

namespace Privifen.V7000.ITF
{
    public class RtdBufBuilder
    {
        public event EventHandler<DataUpdateArgs> UpdateDataEvent;
        /// <summary>
        /// Guards DataBuffer, the changed range and cacheToString; UpdateDataEvent handlers run
        /// while it is held.
        /// </summary>
        private object myLock = new object();
        
        public V7K_ITF_READER ItfFile { get; private set; }
        
        /// <summary>
        /// Character buffer holding the whole record; it grows on writes past its end and is
        /// otherwise only replaced by Load.
        /// </summary>
        private StringBuilder DataBuffer;        
        /// <summary>
        /// Start (inclusive) and end (exclusive) of the changed range; after ClearUpdate the start
        /// is uint.MaxValue and the end 0, which reads as empty.
        /// </summary>
        public uint UpdatedStart { get; private set; }
        public uint UpdatedEnd { get; private set; }
        
        public uint UpdateLength
        {
            get
            {
                 lock(myLock)
                 { 
                     // The range is empty when start is not below end, as after ClearUpdate, so
                     // the unsigned subtraction below cannot wrap.
                     if (UpdatedStart < UpdatedEnd)
                     {
                         return UpdatedEnd - UpdatedStart;
                     }
                 }
                 return 0;
            }
        }

        public int ItfSize { get { return ItfFile.Size; } }
        
        /// <summary>
        /// Reading returns the field's current text, or empty for an unknown name; writing formats
        /// and stores the value as UpdateData does.
        /// </summary>
        public string this[string field]
        {
            get { return GetData(field); }
            set { UpdateData(value, field); }
        }

        /// <summary>
        /// When true, a write whose text already matches the buffer is dropped without widening the
        /// range or raising the event; only writes that fall inside the current buffer are
        /// compared.
        /// </summary>
        public bool CheckForDataChange { get; set; }

        /// <summary>
        /// Starts with an empty template and a zero-length buffer, so the first writes grow the
        /// buffer through the padding path in UpdateData.
        /// </summary>
        public RtdBufBuilder()
        {
            //
            // set to constructor to default
            //
            ItfFile = new V7K_ITF_READER();
            DataBuffer = new StringBuilder(2048);

            CheckForDataChange = true;
            ClearUpdate();
        }

        public RtdBufBuilder(string filename)
            : this() // call default constructor 
        {
            Load(filename);
        }

        public RtdBufBuilder(V7K_ITF_READER itfReader)
            : this() // call default constructor 
        {
            Load(itfReader);
        }
        public void ClearUpdate()
        {
            lock(myLock)
            {
                cacheToString = null;
                UpdatedStart = uint.MaxValue;
                UpdatedEnd = 0;
            }
        }

        /// <summary>
        /// Returns the template item that was written, or null when Find throws because the name is
        /// unknown; the exception is only traced.
        /// </summary>
        public V7K_ITF_Item UpdateData(string data, string field)
        {
            try
            {
                V7K_ITF_Item found = ItfFile.Find(field);
                UpdateData(data, found);
                return found;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            return null;
        } 

        public void UpdateData(string data, V7K_ITF_Item item)
        {
            try
            {
                //
                // this insures the data always is the same length
                // and is justified the way the template dictates            
                //
                if (data == null)
                {
                    data = String.Empty;
                }
                string newText = String.Empty;
                string justify = String.Empty;
                // Only the first letter of Justify counts, since an item loaded from INI can hold
                // the raw text; anything other than R or C is left-justified.
                if (item.Justify.Length > 0)
                {
                    justify = item.Justify.Substring(0, 1);
                }
                // Right: text shorter than the width is space-padded on the left; longer text
                // keeps its first Length characters, so the right end is cut, not the left.
                if (justify.Equals("R", StringComparison.OrdinalIgnoreCase))
                {
                    if (data.Length < item.Length)
                    {
                        newText = data.PadLeft(item.Length, ' ');
                    }
                    else
                    {
                        newText = data.Substring(0, item.Length);
                    }
                }
                else if (justify.Equals("C", StringComparison.OrdinalIgnoreCase))
                {
                    if (data.Length < item.Length)
                    {
                        // Center example: width 10 and "abc" pads left to (10-3)/2+3 = 6, giving "
                        // abc", then right to "   abc    "; an odd spare space goes on the right.
                        newText = data.PadLeft((item.Length - data.Length) / 2 + data.Length, ' ');
                        newText = newText.PadRight(item.Length, ' ');
                    }
                    else
                    {
                        newText = data.Substring(0, item.Length);
                    }
                }
                else // left justify
                {
                    if (data.Length < item.Length)
                    {
                        newText = data.PadRight(item.Length, ' ');
                    }
                    else
                    {
                        newText = data.Substring(0, item.Length);
                    }
                }
                UpdateData(newText, (uint)item.Offset);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        public void UpdateData(string data, uint offset)
        {
            if (offset < 0 || string.IsNullOrEmpty(data))
            {
                return;
            }
            lock (myLock)
            {
                if (offset + data.Length <= DataBuffer.Length)
                {
                    var existingData = this.ToString().Substring((int)offset, data.Length);
                    if (CheckForDataChange)
                    {
                        if (existingData.Equals(data, StringComparison.Ordinal))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // if the offset+len > DataBuffer.Length, then pad with 64 extra characters
                    int charsToAppend = (int)offset + data.Length + 64 - DataBuffer.Length;
                    // Growth example: buffer length 100, offset 95 and 10 characters give
                    // 95+10+64-100 = 69 spaces, length 169, leaving 64 spare characters after the
                    // write.
                    DataBuffer.Append(' ', charsToAppend);
                }
                cacheToString = null;
                for (int i = 0; i < data.Length; ++i)
                {
                    DataBuffer[(int)offset + i] = data[i];
                }
                // The changed range only grows: it becomes the union of the old range and [offset,
                // offset+length), covering any untouched gaps between separate writes.
                if (offset < UpdatedStart)
                {
                    UpdatedStart = offset;
                }
                if ((offset + (uint)data.Length) > UpdatedEnd)
                {
                    UpdatedEnd = offset + (uint)data.Length;
                }
                var handler = UpdateDataEvent;
                if (handler != null)
                {
                    // Handlers get the new text and the whole changed range so far, and run while
                    // the lock is held, so a handler on the same thread can call back into this
                    // object while other threads wait.
                    handler(this, new DataUpdateArgs()
                    {
                        Data = data,
                        Offset = offset,
                        UpdatedStart = UpdatedStart,
                        UpdatedEnd = UpdatedEnd
                    });
                }
            }
        }        

        /// <summary>
        /// Replaces the template and resets the buffer to spaces of the template's Size; the
        /// changed range is left as it was.
        /// </summary>
        public void Load(string filename)
        {
            lock (myLock)
            {
                cacheToString = null;
                ItfFile = new V7K_ITF_READER(filename);
                string strBlank = new string(' ', ItfFile.Size);
                DataBuffer = new StringBuilder(strBlank);
            }
        }

        private void Load(V7K_ITF_READER itfReader)
        {
            lock (myLock)
            {
                cacheToString = null;
                ItfFile = itfReader;
                string strBlank = new string(' ', ItfFile.Size);
                DataBuffer = new StringBuilder(strBlank);
            }
        }

        /// <summary>
        /// With no changes, UpdatedStart cast to int is -1 and the length is 0, so GetData returns
        /// an empty string.
        /// </summary>
        public string GetUpdatedData()
        {
            lock(myLock)
            {
                return GetData((int)UpdatedStart, (int)UpdateLength);                
            }
        }

        /// <summary>
        /// Unknown names make Find throw, which the empty catch turns into an empty string, as it
        /// does for a null item.
        /// </summary>
        public string GetData(string field)
        {
            try
            {
                lock (myLock)
                {
                    V7K_ITF_Item item = ItfFile.Find(field);
                    if (item == null)
                    {
                        return string.Empty;
                    }
                    return GetData(item.Offset, item.Length);
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        public string GetData(int offset, int length)
        {
            string retVal = string.Empty;
            if (length < 1 || offset < 0)
            {
                return retVal;
            }
            try
            {
                lock (myLock)
                {
                    string szData = this.ToString();
                    // An empty buffer or an offset at or past its end yields empty, and a slice
                    // that runs past the end is cut to what remains.
                    if (String.IsNullOrEmpty(szData) || offset >= szData.Length)
                    {
                        return string.Empty;
                    }
                    if (offset + length < szData.Length)
                    {
                        retVal = szData.Substring(offset, length);
                    }
                    else
                    {
                        retVal = szData.Substring(offset);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
            return retVal;
        }

        public bool IsDirty(string field)
        {
            try
            {
                V7K_ITF_Item item = ItfFile.Find(field);
                return IsDirty(item);
            }
            catch
            {
            }
            return false;
        }

        public bool IsDirty(V7K_ITF_Item item)
        {
            try
            {
                if (item == null)
                {
                    return false;
                }
                return IsDirty(item.Offset, item.Length);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Overlap test of [offset, offset+length) against the changed range: with changes at
        /// [10,20), a field at 5 of length 5 ends at 10 and is clean, while a field at 19 of length
        /// 3 is dirty.
        /// </summary>
        public bool IsDirty(int offset, int length)
        {
            lock (myLock)
            {
                if ((offset + length) <= UpdatedStart)
                {
                    return false;
                }
                if (offset >= UpdatedEnd)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsUpdated()
        {
            lock (myLock)
            {
                return UpdatedStart < UpdatedEnd;
            }
        }

        /// <summary>
        /// Marks the whole current buffer as changed so GetUpdatedData returns all of it, without
        /// touching the text.
        /// </summary>
        public void ForceUpdateAll()
        {
            lock (myLock)
            {
                UpdatedStart = 0;
                UpdatedEnd = (uint)DataBuffer.Length;
            }
        }

        string cacheToString;
        public override string ToString()
        {
            lock (myLock)
            {
                if (cacheToString == null)
                {
                    cacheToString = DataBuffer.ToString(0, DataBuffer.Length);
                }
                return cacheToString;
            }
        }
    }
}
