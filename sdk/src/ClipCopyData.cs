/*
 * Wraps a clip-copy parameter struct and releases its data pointer on disposal. It exposes
 * completion, progress, item count, buffer length and buffer pointer as read-only properties.
 * Building from an existing struct takes a fresh pointer from PointerExtension.copy, so disposal
 * frees that pointer and not the source struct's. Conversion back to the struct hands out the same
 * pointer the wrapper later frees.
 */
namespace sdk
{
   using System;

   /// <summary>
   /// 剪輯資料記憶空間結構
   /// </summary>
   public class ClipCopyData : DisposableBase
   {
      /// <summary>
      /// 初始化
      /// </summary>
      public ClipCopyData()
      {
         _value = PARAMS_CLIPCOPY.create();
      }

      /// <summary>
      /// 初始化
      /// </summary>
      /// <param name="param">剪輯資料記憶空間結構參數</param>
      public ClipCopyData(PARAMS_CLIPCOPY? param = null)
      {
         if (param != null)
         {
            _value = param.Value;
            // The copy length is the struct's _length cast to int, and the returned pointer
            // replaces the one taken from param.
            _value._data = PointerExtension.copy(param.Value._data, (int)param.Value._length);
         }
         else
         {
            _value = PARAMS_CLIPCOPY.create();
         }
      }

      /// <summary>
      /// 執行狀態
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
         get { return (Int32)_value._progress; }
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

      /* convert */
      public static implicit operator PARAMS_CLIPCOPY(ClipCopyData o)
      {
         if (o == null)
         {
            return PARAMS_CLIPCOPY.create();
         }

         return o._value;
      }

      public static implicit operator ClipCopyData(PARAMS_CLIPCOPY p)
      {
         return new ClipCopyData(p);
      }

      /// <summary>
      /// 釋放記憶空間資源
      /// </summary>
      protected override void onDisposingUnmanaged(bool disposing)
      {
         // Length is zeroed together with the freed pointer so the struct no longer reports a size
         // for released memory.
         if (_value._data.valid() == true)
         {
            PointerExtension.free(ref _value._data);
            _value._length = 0;
         }
      }

      private PARAMS_CLIPCOPY _value;
   }
}
