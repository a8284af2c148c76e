/*
 * Wraps native structs for a binary frame, clip data items, extended clip-copy data and measured
 * clip results. ClipCopyDataEx walks its data buffer as a packed run of items. ClipCopyDataItem
 * reads each item as a UInt64 offset, then a UInt32 size, then the item bytes, and the next item
 * starts right after those bytes. Items point into that buffer rather than holding their own
 * bytes. ClipCopyMeasuredResult stores its scope and begin spot as SCOPE and SPOT structs and
 * converts them back on each read.
 */
namespace sdk
{
   using System;
   using System.Collections.Generic;

   #region COMPOUND-TYPE CLASS

   public class BinaryFrame
   {
      public BinaryFrame(PARAM_BINARY_FRAME? param)
      {
         // A missing struct is replaced with PARAM_BINARY_FRAME.create().
         _value = param != null ? param.Value : PARAM_BINARY_FRAME.create();
      }

      public IntPtr Buffer
      {
         get { return _value._buf; }
      }

      public Int32 BufferLength
      {
         get { return _value._bufLen; }
      }

      public bool Display
      {
         get { return _value._display; }
      }

      public static implicit operator BinaryFrame(PARAM_BINARY_FRAME p)
      {
         return new BinaryFrame(p);
      }

      public static implicit operator PARAM_BINARY_FRAME(BinaryFrame o)
      {
         return o._value;
      }

      private PARAM_BINARY_FRAME _value;
   }
   #endregion

   /// <summary>
   /// 剪輯資料記憶空間的項目結構
   /// </summary>
   public class ClipCopyDataItem : ICloneable
   {
      /// <summary>
      /// 初始化 剪輯資料記憶空間的項目結構
      /// </summary>
      public ClipCopyDataItem()
      {
      }

      /// <summary>
      /// 初始化 剪輯資料記憶空間的項目結構
      /// </summary>
      /// <param name="ptr">記憶空間指標位置</param>
      public ClipCopyDataItem(IntPtr ptr)
      {
         _offset = PointerExtension.read<UInt64>(ptr);
         // The pointer advances past each header field in turn, so after both reads it addresses
         // the item bytes.
         PointerExtension.offset(ref ptr, PointerExtension.size(typeof(UInt64)));

         _size = PointerExtension.read<UInt32>(ptr);
         PointerExtension.offset(ref ptr, PointerExtension.size(typeof(UInt32)));

         // Only the address is kept; the bytes stay in the caller's buffer, which must outlive
         // this item.
         _item = ptr;
      }

      /// <summary>
      /// 指標至剪輯資料項目(儲存設備格式)地址
      /// </summary>
      public IntPtr Data
      {
         get { return _item; }
      }

      /// <summary>
      /// 剪輯資料項目(儲存設備格式)尺寸
      /// </summary>
      public UInt32 Size
      {
         get { return _size; }
      }

      /// <summary>
      /// 剪輯資料項目(儲存設備格式)在檔頭中的位移
      /// </summary>
      public UInt64 Offset
      {
         get { return _offset; }
      }

      #region interface ICloneable

      /// <summary>
      /// 複製自身
      /// </summary>
      /// <returns>回傳 自身</returns>
      public object Clone()
      {
         // A memberwise clone shares the same item pointer, so both copies read the same bytes.
         return this.MemberwiseClone();
      }
      #endregion

      private IntPtr _item;
      private UInt32 _size;
      private UInt64 _offset;
   }

   /// <summary>
   /// 擴展剪輯資料記憶空間結構
   /// </summary>
   public class ClipCopyDataEx
   {
      /// <summary>   
      /// 擴展剪輯資料記憶空間結構
      /// </summary>
      /// <param name="param"></param>
      public ClipCopyDataEx(PARAMS_CLIPCOPY_EX? param = null)
      {
         // Without a param, _value stays the zeroed default struct rather than a create() result,
         // so Count is 0 and Items returns null.
         if (param.has() == true)
         {
            _value = param.value();
         }
      }

      /// <summary>
      /// 剪輯資料記憶空間的項目集合
      /// </summary>
      /// <returns></returns>
      protected List<ClipCopyDataItem> items()
      {
         List<ClipCopyDataItem> items = null;

         // Count and pointer are read into locals, so the walk advances a local pointer and leaves
         // _value unchanged.
         UInt32 ccount = _value._count;
         IntPtr cdata = _value._data;
         // An empty count or an invalid data pointer returns null rather than an empty list.
         if (ccount > 0 && cdata.valid() == true)
         {
            items = new List<ClipCopyDataItem>();
            for (int i = 0; i < ccount; i++)
            {
               ClipCopyDataItem cci = new ClipCopyDataItem(cdata);
               items.add<ClipCopyDataItem>(cci);

               // The next header begins Size bytes past this item's Data; for example, an item
               // whose Size is 100 places the next header 100 bytes after its Data.
               cdata = cci.Data;
               PointerExtension.offset(ref cdata, cci.Size);
            }
         }

         return items;
      }

      /// <summary>
      /// 執行狀態
      /// </summary>
      public CLIP_COPY_STATUS Status
      {
         get { return (CLIP_COPY_STATUS)_value._step; }
      }

      /// <summary>
      /// 是否執行完成
      /// </summary>
      public bool Completed
      {
         get { return _value._completed; }
      }

      /// <summary>
      /// 執行進度, 完成為 100
      /// </summary>
      public Int32 Progress
      {
         // The raw progress field is turned into an Int32 through a double conversion.
         get { return ((double)_value._progress).toInt32(); }
      }

      /// <summary>
      /// 剪輯資料記憶空間的項目數量
      /// </summary>
      public UInt32 Count
      {
         get { return _value._count; }
      }

      /// <summary>
      /// 剪輯資料記憶空間尺寸
      /// </summary>
      public UInt32 Length
      {
         get { return _value._length; }
      }

      /// <summary>
      /// 剪輯資料記憶空間位置
      /// </summary>
      public IntPtr Data
      {
         get { return _value._data; }
      }

      /// <summary>
      /// 是否對齊
      /// </summary>
      public bool Aligned
      {
         get { return _value._alignment; }
      }

      public List<ClipCopyDataItem> Items
      {
         // The list is rebuilt by walking the buffer on every read.
         get { return items(); }
      }

      public override string ToString()
      {
         return _value.ToString();
      }

      public static implicit operator PARAMS_CLIPCOPY_EX(ClipCopyDataEx obj)
      {
         // Requires a non-null wrapper, since _value is read directly.
         return obj._value;
      }

      public static implicit operator ClipCopyDataEx(PARAMS_CLIPCOPY_EX value)
      {
         return new ClipCopyDataEx(value);
      }

      private PARAMS_CLIPCOPY_EX _value;
   }

   /// <summary>
   /// 剪輯預估結果
   /// </summary>
   public class ClipCopyMeasuredResult
   {
      /// <summary>
      /// 初始化 剪輯預估結果
      /// </summary>
      public ClipCopyMeasuredResult()
      {
         // The default result has a zero duration and size, with default scope and spot structs.
         _scope = SCOPE.create();
         _originalBeginSpot = SPOT.create();
         _duration = 0;
         _size = 0;
      }

      /// <summary>
      /// 初始化 剪輯預估結果
      /// </summary>
      /// <param name="scope">與需求相符的時間區間</param>
      /// <param name="originalBegin">剪輯需求的起始時間區間</param>
      /// <param name="duration">期間</param>
      /// <param name="size">檔案大小</param>
      public ClipCopyMeasuredResult(Scope scope, Spot originalBegin, UInt64 duration, UInt64 size)
      {
         // Null scope or spot arguments fall back to the create() defaults; duration and size are
         // stored as given.
         _scope = scope != null ? (SCOPE)scope : SCOPE.create();
         _originalBeginSpot = originalBegin != null ? (SPOT)originalBegin : SPOT.create();
         _duration = duration;
         _size = size;
      }

      /// <summary>
      /// 與需求相符的時間區間 (in UTC)
      /// </summary>
      public Scope Scope
      {
         get
         {
            // Each read converts the stored SCOPE back into a Scope.
            return _scope;
         }
         set
         {
            _scope = (SCOPE)value;
         }
      }

      /// <summary>
      /// 剪輯需求的起始時間區間 (in UTC)
      /// </summary>
      public Spot OriginalBeginSpot
      {
         get
         {
            return _originalBeginSpot;
         }
         set
         {
            _originalBeginSpot = value;
         }
      }

      /// <summary>
      /// 期間 (in milli-seconds)
      /// </summary>
      public ulong Duration
      {
         get
         {
            return _duration;
         }
         set
         {
            _duration = value;
         }
      }

      /// <summary>
      /// 檔案大小
      /// </summary>
      public ulong Size
      {
         get
         {
            return _size;
         }
         set
         {
            _size = value;
         }
      }

      public override string ToString()
      {
         // Lists the scope, the original begin spot, the duration and the size in that order,
         // separated by commas.
         return String.Format("{0}, {1}, {2}, {3}", _scope, _originalBeginSpot, _duration, _size);
      }

      private SCOPE _scope;
      private SPOT _originalBeginSpot;
      private ulong _duration;
      private ulong _size;
   }
}
