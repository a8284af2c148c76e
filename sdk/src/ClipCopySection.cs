/*
 * Holds two wrappers over native clip-copy structs. ClipCopySection reads a section index and a
 * total count, and derives the last index as total minus one: for a total of 3 the last index is
 * 2, and IsLastSection holds only when Current is 2. ClipCopySizeEx holds a size-measurement
 * struct and can align its size to a block size. set records the incoming size as OriginalSize
 * before any alignment, and turning alignment off writes that saved value back. Conversions to and
 * from the structs pass the struct by value.
 */
namespace sdk
{
   using System;

   /// <summary>
   /// 剪輯資料切片結構
   /// </summary>
   public class ClipCopySection
   {
      /// <summary>
      /// 初始化 剪輯資料切片結構
      /// </summary>
      public ClipCopySection()
         : this(null)
      {
      }

      /// <summary>
      /// 初始化 剪輯資料切片結構
      /// </summary>
      public ClipCopySection(CLIP_COPY_SECTION? param)
      {
         _value = param != null ? param.Value : CLIP_COPY_SECTION.create();
      }

      /// <summary>
      /// 剪輯資料切片結構的實例代碼
      /// </summary>
      public int Instance
      {
         get { return _value._instance; }
      }

      /// <summary>
      /// 目前的切片索引
      /// </summary>
      public int Current
      {
         get { return _value._section; }
      }

      /// <summary>
      /// 已有的切片總數量
      /// </summary>
      public int Total
      {
         get { return _value._total; }
      }

      /// <summary>
      /// 最末尾的切片索引
      /// </summary>
      public int Last
      {
         // With a total of 0 this gives -1, so IsLastSection is true only if the section field is
         // also -1.
         get { return _value._total - 1; }
      }

      /// <summary>
      /// 是否為最末尾的切片
      /// </summary>
      public bool IsLastSection
      {
         get { return _value._section == Last; }
      }

      /* convert */
      public static implicit operator ClipCopySection(CLIP_COPY_SECTION p)
      {
         return new ClipCopySection(p);
      }

      public static implicit operator CLIP_COPY_SECTION(ClipCopySection o)
      {
         return o._value;
      }

      public override string ToString()
      {
         return _value.ToString();
      }

      private CLIP_COPY_SECTION _value;
   }

   /// <summary>
   /// extended clip copy size
   /// </summary>
   public class ClipCopySizeEx
   {
      /// <summary>
      /// This is the alignment block of 16 KiB (16384 bytes); _alignSize is only assigned in its
      /// initializer, so every instance uses it.
      /// </summary>
      public const UInt32 DEFAULT_ALIGN_SIZE = 16 * 1024;

      /// <summary>
      /// initial
      /// </summary>
      public ClipCopySizeEx()
         : this((ClipCopySizeEx)null)
      {
      }

      /// <summary>
      /// initial
      /// </summary>
      public ClipCopySizeEx(PARAMS_CLIPCOPYSIZE_EX value, bool align = false)
      {
         set(value, align);
      }

      /// <summary>
      /// initial
      /// </summary>
      public ClipCopySizeEx(ClipCopySizeEx other, bool align = false)
      {
         set(other, align);
      }

      /// <summary>
      /// set
      /// </summary>
      public void set(ClipCopySizeEx other, bool align = false)
      {
         set(other != null ? other._value : PARAMS_CLIPCOPYSIZE_EX.create(), align);  
      }

      /// <summary>
      /// set
      /// </summary>
      public void set(PARAMS_CLIPCOPYSIZE_EX value, bool align = false)
      {
         _value = value;
         // The size is saved before alignment so that Aligned = false can restore it; for example,
         // a measured 20000 bytes stays in OriginalSize even after alignment changes Size.
         _originalSize = value._size;

         if (align == true)
         {
            setAligned(align);
         }
      }

      /// <summary>
      /// restore
      /// </summary>
      public void reset()
      {
         // Only the wrapped struct is reset; OriginalSize keeps the value saved by the last set
         // call.
         _value.reset();
      }

      /// <summary>
      /// judge alignment
      /// </summary>
      protected bool aligned()
      {
         return Alignment.aligned(_value._size, _alignSize);
      }

      /// <summary>
      /// set alignment
      /// </summary>
      protected void setAligned(bool align)
      {
         if (align == true)
         {
            // An already aligned size is left untouched, so repeated Aligned = true calls do not
            // change it.
            if (aligned() == false)
            {
               _value._size = Alignment.align(_value._size, _alignSize);
            }
         }
         else
         {
            // Clearing alignment also discards any direct Size assignment, because the saved
            // OriginalSize is written back over it.
            _value._size = _originalSize;
         }
      }

      /// <summary>
      /// 剪輯大小量測狀態
      /// </summary>
      public CLIP_COPY_MEASURE_STATUS Status
      {
         get { return (CLIP_COPY_MEASURE_STATUS)_value._status; }
         // The status enum is narrowed to sbyte for the struct field.
         set { _value._status = (sbyte)value; }
      }

      /// <summary>
      /// 剪輯大小量測值(byte)
      /// </summary>
      public UInt64 Size
      {
         get { return _value._size; }
         set { _value._size = value; }
      }

      /// <summary>
      /// 剪輯量測的起始時間
      /// </summary>
      public Time Begin
      {
         get { return new Time(_value._begin); }
         set { _value._begin = (Int64)value; }         
      }

      /// <summary>
      /// 剪輯量測的結束時間
      /// </summary>
      public Time End
      {
         get { return new Time(_value._end); }
         set { _value._end = (Int64)value; }
      }

      /// <summary>
      /// 量測區段
      /// </summary>
      public Scope Range
      {
         get { return new Scope(Begin, End); }
         // Only the two time fields are written; the Scope object itself is not kept.
         set { _value._begin = (Int64)(value.Begin).Time; _value._end = (Int64)(value.End).Time; }
      }

      /// <summary>
      /// 是否對齊
      /// </summary>
      public bool Aligned
      {
         // Reports whether the current Size is aligned, whether or not alignment was ever
         // requested.
         get { return aligned(); }
         set { setAligned(value); }
      }

      /// <summary>
      /// 尚未調整為對齊尺寸時的原始備份值
      /// </summary>
      public UInt64 OriginalSize
      {
         get { return _originalSize; }
      }

      /* convert */
      public static implicit operator PARAMS_CLIPCOPYSIZE_EX(ClipCopySizeEx obj)
      {
         // A null wrapper converts to the default struct from create().
         if (obj == null)
         {
            return PARAMS_CLIPCOPYSIZE_EX.create();
         }

         return obj._value;
      }

      public static implicit operator ClipCopySizeEx(PARAMS_CLIPCOPYSIZE_EX value)
      {
         return new ClipCopySizeEx(value);
      }

      public override string ToString()
      {
         return _value.ToString();
      }

      private PARAMS_CLIPCOPYSIZE_EX _value;

      private UInt32 _alignSize = DEFAULT_ALIGN_SIZE;
      private UInt64 _originalSize;
   }
}
