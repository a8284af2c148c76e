namespace sdk
{
   using System;

   /// <summary>
   /// progressing
   /// </summary>
   public class Progress : IEquatable<Progress>
   {
      /// <summary>
      /// initial
      /// </summary>
      public Progress()
         : this(0)
      {
      }

      /// <summary>
      /// initial
      /// </summary>
      public Progress(Int32 def)
      {
         // Step and percent start from the created default struct; def only seeds Default.
         _value = PROGRESS.create();
         _default = def;
      }

      /// <summary>
      /// initial
      /// </summary>
      public Progress(Progress p, Int32 def = 0)
      {
         if (p == null)
         {
            throw new ArgumentNullException();
         }

         _value = p._value;
         _default = def;
      }

      /// <summary>
      /// initial
      /// </summary>
      public Progress(PROGRESS v, Int32 def = 0)
      {
         _value = v;
         _default = def;
      }

      /// <summary>
      /// set
      /// </summary>
      public void set(Progress obj)
      {
         if (obj != null)
         {
            _value = obj._value;
         }
      }

      /// <summary>
      /// set
      /// </summary>
      public void set(Int32 step, Int32 percent)
      {
         // Step and percent are exchanged separately, so a reader can see the new step with the
         // old percent.
         InterlockedExtension.exchange(ref _value._step, step);
         InterlockedExtension.exchange(ref _value._progress, percent);
      }

      /// <summary>
      /// reset to default
      /// </summary>
      public void reset()
      {
         set(Default, 0);
      }

      /// <summary>
      /// get hash-key
      /// </summary>
      public override int GetHashCode()
      {
         return _value.GetHashCode();
      }

      /// <summary>
      /// judge equal
      /// </summary>
      public override bool Equals(object obj)
      {
         // Compares values through the typed Equals, consistent with GetHashCode.
         return Equals(obj as Progress);
      }

      /// <summary>
      /// judge equal
      /// </summary>
      public bool Equals(Progress p)
      {
         return (p != null && _value.Equals(p._value));
      }

      /* convert */
      public static implicit operator Progress(PROGRESS v)
      {
         return new Progress(v, 0);
      }

      public static implicit operator PROGRESS(Progress p)
      {
         return p._value;
      }

      /// <summary>
      /// value of stage 
      /// </summary>
      public Int32 Step
      {
         get { return InterlockedExtension.read(ref _value._step); }
         set { InterlockedExtension.exchange(ref _value._step, value); }
      }

      /// <summary>
      /// value of percent
      /// </summary>
      public Int32 Percent
      {
         get { return InterlockedExtension.read(ref _value._progress); }
         set { InterlockedExtension.exchange(ref _value._progress, value); }
      }

      /// <summary>
      /// judge operation complete or not
      /// </summary>
      public bool Completed
      {
         // Only exactly 100 counts as completed.
         get { return ((InterlockedExtension.read(ref _value._progress) == 100)); }
      }

      /// <summary>
      /// default value of progress
      /// </summary>
      public Int32 Default
      {
         get { return InterlockedExtension.read(ref _default); }
         set { InterlockedExtension.exchange(ref _default, value); }
      }

      /// <summary>
      /// Struct copy; set(Progress) copies values, so later changes are not shared.
      /// </summary>
      protected PROGRESS _value;
      protected Int32 _default;
   }
}
