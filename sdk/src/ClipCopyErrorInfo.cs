/*
 * Wraps a clip-copy error struct and reads out its context id, storage generation and error code.
 * A missing struct, or a null wrapper converted back, falls back to CLIP_COPY_ERROR_INFO.create().
 */
namespace sdk
{
   /// <summary>
   /// 剪輯錯誤的詳細資訊結構
   /// </summary>
   public class ClipCopyErrorInfo
   {
      /// <summary>
      /// 初始化
      /// </summary>
      /// <param name="param">剪輯錯誤的詳細資訊結構</param>
      public ClipCopyErrorInfo(CLIP_COPY_ERROR_INFO? param = null)
      {
         _value = param != null ? param.Value : CLIP_COPY_ERROR_INFO.create();
      }

      /// <summary>
      /// 剪輯工作代碼
      /// </summary>
      public int ContextId
      {
         get { return _value._contextId; }
      }

      /// <summary>
      /// 設備世代類型
      /// </summary>
      public STORAGE_GENERATION Generation
      {
         // The raw generation field is cast to STORAGE_GENERATION without a range check, so
         // unlisted values pass through unchanged.
         get { return (STORAGE_GENERATION)_value._generation; }
      }

      /// <summary>
      /// 錯誤代碼
      /// </summary>
      public int Error
      {
         get { return _value._ec; }
      }

      /* convert */

      public static implicit operator CLIP_COPY_ERROR_INFO(ClipCopyErrorInfo o)
      {
         if (o == null)
         {
            return CLIP_COPY_ERROR_INFO.create();
         }

         return o._value;
      }

      public static implicit operator ClipCopyErrorInfo(CLIP_COPY_ERROR_INFO p)
      {
         return new ClipCopyErrorInfo(p);
      }

      /// <summary>
      /// The text comes from the wrapped struct's own ToString.
      /// </summary>
      public override string ToString()
      {
         return _value.ToString();
      }

      private CLIP_COPY_ERROR_INFO _value;
   }
}
