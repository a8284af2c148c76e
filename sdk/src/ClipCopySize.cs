/*
 * Read-only wrapper over a clip size measurement struct that exposes the status, the byte size and
 * the measured time range. A null struct or a null wrapper falls back to
 * PARAMS_CLIPCOPYSIZE.create().
 */
namespace sdk
{
   using System;

   /// <summary>
   /// 剪輯大小量測結果結構
   /// </summary>
   public class ClipCopySize
   {
      /// <summary>
      /// 初始化 剪輯大小量測結果結構
      /// </summary>
      /// <param name="param">剪輯大小量測結果結構參數</param>
      public ClipCopySize(PARAMS_CLIPCOPYSIZE? param = null)
      {
         _value = param != null ? param.Value : PARAMS_CLIPCOPYSIZE.create();
      }

      /// <summary>
      /// 剪輯量測狀態
      /// </summary>
      public CLIP_COPY_MEASURE_STATUS Status
      {
         get { return (CLIP_COPY_MEASURE_STATUS)_value._completeStatus; }
      }

      /// <summary>
      /// 剪輯大小量測值(byte)
      /// </summary>
      public UInt32 Size
      {
         // Size is a UInt32 here, unlike the UInt64 Size of ClipCopySizeEx, so it tops out at
         // 4294967295 bytes.
         get { return _value._clipCopySize; }
      }

      /// <summary>
      /// 剪輯量測的起始時間
      /// </summary>
      public Time Begin
      {
         get { return (Time)_value._begin; }
      }

      /// <summary>
      /// 剪輯量測的結束時間
      /// </summary>
      public Time End
      {
         get { return (Time)_value._end; }
      }

      /// <summary>
      /// 量測區段
      /// </summary>
      public Scope Range
      {
         // Each read builds a new Scope from Begin and End, so changing the returned object does
         // not reach the struct.
         get { return new Scope(Begin, End); }
      }

      /* convert */
      public static implicit operator PARAMS_CLIPCOPYSIZE(ClipCopySize o)
      {
         if (o == null)
         {
            return PARAMS_CLIPCOPYSIZE.create();
         }

         return o._value;
      }

      public static implicit operator ClipCopySize(PARAMS_CLIPCOPYSIZE p)
      {
         return new ClipCopySize(p);
      }

      private PARAMS_CLIPCOPYSIZE _value;
   }
}
