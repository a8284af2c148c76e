namespace sdk
{
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// 剪輯選項, 適用於 FLV 與 MP4 剪輯命令
   /// </summary>
   public class ClipCopyOption : ICloneable
   {
      /// <summary>
      /// 剪輯選項的預設分割檔案大小
      /// </summary>
      public struct PRESET
      {
         /// <summary>
         /// 剪輯選項的預設分割檔案大小字面描述
         /// </summary>
         public struct SPLIT_SIZE
         {
            /// <summary>
            /// 20MB
            /// </summary>
            public const UInt64 SZ_020_MB = 20 * 1024 * 1024;

            /// <summary>
            /// 64MB
            /// </summary>
            public const UInt64 SZ_064_MB = 64 * 1024 * 1024;

            /// <summary>
            /// 128MB
            /// </summary>
            public const UInt64 SZ_128_MB = 128 * 1024 * 1024;

            /// <summary>
            /// 256MB
            /// </summary>
            public const UInt64 SZ_256_MB = 256 * 1024 * 1024;

            /// <summary>
            /// 512MB
            /// </summary>
            public const UInt64 SZ_512_MB = 512 * 1024 * 1024;

            /// <summary>
            /// 1GB
            /// </summary>
            public const UInt64 SZ_001_GB = 1024 * 1024 * 1024;

            /// <summary>
            /// 2GB
            /// </summary>
            public const UInt64 SZ_002_GB = 2 * 1024 * 1024 * 1024UL;

            /// <summary>
            /// 3GB
            /// </summary>
            public const UInt64 SZ_003_GB = 3UL * 1024 * 1024 * 1024;

            /// <summary>
            /// 4GB
            /// </summary>
            public const UInt64 SZ_004_GB = 4UL * 1024 * 1024 * 1024;

            /// <summary>
            /// 初始化 剪輯選項的預設分割檔案大小 結構
            /// </summary>
            public SPLIT_SIZE(UInt64 v)
            {
               _value = v;
            }

            /// <summary>
            ///  建立 剪輯選項的預設分割檔案大小 結構
            /// </summary>
            public static SPLIT_SIZE create()
            {
               // The default split size is 3 GiB.
               return new SPLIT_SIZE(SZ_003_GB);
            }

            public static implicit operator SPLIT_SIZE(UInt64 v)
            {
               return new SPLIT_SIZE(v);
            }

            public static implicit operator UInt64(SPLIT_SIZE p)
            {
               return p._value;
            }

            public override string ToString()
            {
               // Sizes that are not presets give an empty string.
               string desc = "";
               switch (_value)
               {
                  case SZ_020_MB: { desc = "20MB"; } break;
                  case SZ_064_MB: { desc = "64MB"; } break;
                  case SZ_128_MB: { desc = "128MB"; } break;
                  case SZ_256_MB: { desc = "256MB"; } break;
                  case SZ_512_MB: { desc = "512MB"; } break;
                  case SZ_001_GB: { desc = "1GB"; } break;
                  case SZ_002_GB: { desc = "2GB"; } break;
                  case SZ_003_GB: { desc = "3GB"; } break;
                  case SZ_004_GB: { desc = "4GB"; } break;
                  default: break;
               }

               return desc;
            }

            private UInt64 _value;
         }
      }

      /// <summary>
      /// 所有的剪輯選項的預設分割檔案大小
      /// </summary>
      public static readonly List<PRESET.SPLIT_SIZE> PresetSplitSizes = new List<PRESET.SPLIT_SIZE>
      {
         (PRESET.SPLIT_SIZE.SZ_064_MB),
         (PRESET.SPLIT_SIZE.SZ_128_MB),
         (PRESET.SPLIT_SIZE.SZ_256_MB),
         (PRESET.SPLIT_SIZE.SZ_512_MB),
         (PRESET.SPLIT_SIZE.SZ_001_GB),
         (PRESET.SPLIT_SIZE.SZ_002_GB),
         (PRESET.SPLIT_SIZE.SZ_003_GB)
      };

      /// <summary>
      /// 初始化
      /// </summary>
      /// <param name="cameras">剪輯的頻道群組</param>
      /// <param name="scope">剪輯的時間區間</param>
      /// <param name="path">剪輯的目的目錄路徑</param>
      /// <param name="password">剪輯加密的通行碼, 空白表示不加密</param>
      /// <param name="playerPath">播放器檔案路徑</param>
      /// <param name="slice">是否開啟分割模式</param>
      /// <param name="maxFileSize">檔案最大限制, 說明: 1). 若開啟分割模式, 則用於指定分割檔案大小; 2). 若非于開啟分割模式, 則用於限制輸出檔案尺寸. </param>
      public ClipCopyOption(
         ChannelSet cameras = null, 
         Scope scope = null, 
         string path = "",
         string password = "",
         string playerPath = "",
         bool slice = true, 
         UInt64 maxFileSize = PRESET.SPLIT_SIZE.SZ_003_GB)
      {
         // Inputs are copied so later changes by the caller do not reach the option.
         _cameras = cameras.clone<ChannelSet>(null);
         _scope = scope.clone<Scope>(null);
         _path = path.clone();
         _password = password.clone();
         _playerPath = playerPath.clone();
         BOOLExtension.set(ref _slice, slice);
         _maxFileSize = maxFileSize;
      }

      /// <summary>
      /// 檢查 cameras 欄位內容
      /// </summary>
      /// <returns>回傳 是否合法</returns>
      public bool validCameras() 
      { 
         // An empty camera set fails; a null set passes.
         return (_cameras.count<Int32>() > 0 || _cameras == null);
      }

      /// <summary>
      /// 檢查 scope 欄位內容
      /// </summary>
      /// <returns>回傳 是否合法</returns>
      public bool validScope()
      {
         // A null scope or one with an invalid end passes; otherwise begin must not be after end.
         return (_scope == null || (_scope.Begin.Valid == false || _scope.End.Valid == false || _scope.Begin <= _scope.End));
      }

      /// <summary>
      /// 檢查 path 欄位內容
      /// </summary>
      /// <returns>回傳 是否合法</returns>
      public bool validPath()
      {
         return !(_path.isNullOrEmpty());
      }

      /// <summary>
      /// 檢查 password 欄位內容
      /// </summary>
      /// <returns>回傳 是否合法</returns>
      public bool validPassword() 
      { 
         // Encrypt defaults to true, so a password is required unless encryption is turned off.
         if(Encrypt == false)
         {
            return true;
         }

         return !(_password.isNullOrEmpty());
      }

      /// <summary>
      /// 檢查 playerPath 欄位內容
      /// </summary>
      /// <returns>回傳 是否合法</returns>
      public bool validPlayerPath()
      {
         return !(_playerPath.isNullOrEmpty());
      }

      /// <summary>
      /// 檢查 本體 內容
      /// </summary>
      public bool Valid
      {
         get
         {
            return validCameras() && validScope() && validPath() && validPassword() && validPlayerPath();
         }
      }

      #region interface ICloneable

      /// <summary>
      /// 複製自身
      /// </summary>
      /// <returns>回傳 自身</returns>
      public object Clone()
      {
         // The clone carries Encrypt and MetaData as well.
         ClipCopyOption obj = new ClipCopyOption(_cameras, _scope, _path, _password, _playerPath, BOOLExtension.toBool(ref _slice), _maxFileSize);
         obj.Encrypt = Encrypt;
         obj.MetaData = MetaData;
         return obj;
      }

      #endregion

      /// <summary>
      /// 剪輯的頻道群組
      /// </summary>
      public ChannelSet Cameras
      {
         get { return _cameras; }
         set { _cameras = value.clone<ChannelSet>(null); }
      }

      /// <summary>
      /// 剪輯的時間區間
      /// </summary>
      public Scope Scope
      {
         get { return _scope; }
         set { _scope = value.clone<Scope>(null); }
      }

      /// <summary>
      /// 剪輯的目的目錄路徑
      /// </summary>
      public string Path
      {
         get { return _path; }
         set { _path = value.clone(); }
      }

      /// <summary>
      /// 剪輯加密的通行碼, 空白表示不加密
      /// </summary>
      public string Password
      {
         get { return _password; }
         set { _password = value.clone(); }
      }

      /// <summary>
      /// 播放器檔案路徑
      /// </summary>
      public string PlayerPath
      {
         get { return _playerPath; }
         set { _playerPath = value.clone(); }
      }

      /// <summary>
      /// 開啟或關閉加密. 開啟加密功能則需要通行碼.
      /// </summary>
      public bool Encrypt
      {
         get { return BOOLExtension.toBool(ref _encrypt); }
         set { BOOLExtension.set(ref _encrypt, value); }
      }

      /// <summary>
      /// 開啟或關閉隨附元資料. 開啟元資料則播放器檔案有效.
      /// </summary>
      public bool MetaData
      {
         get { return BOOLExtension.toBool(ref _metaData); }
         set { BOOLExtension.set(ref _metaData, value); }
      }

      /// <summary>
      /// 是否開啟分割
      /// </summary>
      public bool Slice
      {
         get { return BOOLExtension.toBool(ref _slice); }
         set { BOOLExtension.set(ref _slice, value); }
      }

      /// <summary>
      /// 檔案最大限制, 說明: 1). 若開啟分割模式, 則用於指定分割檔案大小; 2). 若非于開啟分割模式, 則用於限制輸出檔案尺寸.
      /// </summary>
      public UInt64 MaxFileSize
      {
         get { return _maxFileSize; }
         set { _maxFileSize = value; }
      }

      /// <summary>
      /// 轉換為參數結構
      /// </summary>
      public CLIP_COPY_OPTION toParam()
      {
         // A null scope, which validScope accepts, sends invalid times; the slice, size and player
         // path fields are not sent.
         Scope scope = new Scope(_scope);
         return new CLIP_COPY_OPTION((STRING_VL)_password, (STRING_VL)_path, (CAMERA_LIST)_cameras, (Int64)scope.Begin.Time, (Int64)scope.End.Time);
      }

      /* convert */
      public static implicit operator CLIP_COPY_OPTION(ClipCopyOption opt)
      {
         // A null option converts to the created default struct.
         return opt != null ? opt.toParam() : CLIP_COPY_OPTION.create();
      }

      private ChannelSet _cameras;
      private Scope _scope;
      private string _path = "";
      private string _password = "";
      private Int32 _encrypt = true.toInt32();
      private string _playerPath = "";
      private Int32 _metaData = true.toInt32();
      private Int32 _slice;
      private UInt64 _maxFileSize;
   }

   public static class ClipCopyOptionExtension
   {
      public static bool valid(this ClipCopyOption opt)
      {
         return (opt != null ? opt.Valid : false);
      }
   }
}
