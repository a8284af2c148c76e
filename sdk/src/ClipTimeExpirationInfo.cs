/*
 * Holds an expiry time plus an internal and an external server address and port, and copies them
 * to and from a native struct whose strings pass through STRING_VL. valid requires a valid time
 * and two non-empty addresses; ports are not checked. A parameterless instance starts with an
 * empty time, empty addresses and DEFAULT_SERVER_PORT for both ports, so it fails valid until the
 * time and both addresses are set.
 */
namespace sdk
{
   using System;

   /// <summary>
   /// 剪輯圖資的超過或大於時效的資訊結構
   /// </summary>
   public class ClipTimeExpirationInfo
   {
      /// <summary>
      /// 預設的 Samurai 服務通訊埠
      /// </summary>
      public const UInt16 DEFAULT_SERVER_PORT = 10089;

      /// <summary>
      /// 初始化 剪輯圖資的超過或大於時效的資訊結構
      /// </summary>
      public ClipTimeExpirationInfo()
      {
      }

      /// <summary>
      /// 初始化 剪輯圖資的超過或大於時效的資訊結構
      /// </summary>
      /// <param name="param">剪輯圖資的超過或大於時效的資訊結構</param>
      public ClipTimeExpirationInfo(CLIP_TIME_EXPIRATION_INFO param)
      {
         // Fields are read out of the struct once here; the struct itself is not kept.
         _time = (Time)param._time;
         _internalServerAddress = (string)param._internalServer;
         _internalServerPort = param._internalPort;
         _externalServerAddress = (string)param._externalServer;
         _externalServerPort = param._externalPort;
      }

      /// <summary>
      /// 核驗成員值
      /// </summary>
      public bool valid()
      {
         // For example, a valid time with an internal address set but an empty external address
         // returns false.
         return (_time.valid() && _internalServerAddress.isNullOrEmpty() == false && _externalServerAddress.isNullOrEmpty() == false);
      }

      /* convert */
      public static implicit operator CLIP_TIME_EXPIRATION_INFO(ClipTimeExpirationInfo info)
      {
         // info must not be null, because its fields are read directly.
         CLIP_TIME_EXPIRATION_INFO obj = new CLIP_TIME_EXPIRATION_INFO(
            (TIME64)info._time,
            (STRING_VL)info._internalServerAddress,
            info._internalServerPort,
            (STRING_VL)info._externalServerAddress,
            info._externalServerPort);
         
         return obj;
      }

      public static implicit operator ClipTimeExpirationInfo(CLIP_TIME_EXPIRATION_INFO param)
      {
         return new ClipTimeExpirationInfo(param);
      }

      /// <summary>
      /// 失效的時間
      /// </summary>
      public Time ExpiringTime
      {
         get { return _time; }
         set { _time = value; }
      }

      /// <summary>
      /// 內部使用的 Samurai 服務IP
      /// </summary>
      public string InternalServerAdderss
      {
         get { return _internalServerAddress; }
         set { _internalServerAddress = value; }
      }

      /// <summary>
      /// 外部使用的 Samurai 服務IP
      /// </summary>
      public string ExternalServerAdderss
      {
         get { return _externalServerAddress; }
         set { _externalServerAddress = value; }
      }

      /// <summary>
      /// 內部使用的 Samurai 服務通訊埠
      /// </summary>
      public ushort InternalServerPort
      {
         get { return _internalServerPort; }
         set { _internalServerPort = value; }
      }

      /// <summary>
      /// 外部使用的 Samurai 服務通訊埠
      /// </summary>
      public ushort ExternalServerPort
      {
         get { return _externalServerPort; }
         set { _externalServerPort = value; }
      }

      public override string ToString()
      {
         // Formats as the expiry, then the internal host:port, then the external host:port,
         // separated by slashes.
         return string.Format("expires on {0} / internal server {1}:{2} / external server {3}:{4}", _time, _internalServerAddress, _internalServerPort, _externalServerAddress, _externalServerPort);
      }

      private Time _time = new Time();
      private string _internalServerAddress = "";
      private string _externalServerAddress = "";
      /// <summary>
      /// Both ports default to the same constant, so the two ports only differ after a setter or
      /// the struct constructor assigns them.
      /// </summary>
      private UInt16 _internalServerPort = DEFAULT_SERVER_PORT;
      private UInt16 _externalServerPort = DEFAULT_SERVER_PORT;
   }
}
