using Newtonsoft.Json;
using System.IO;
using sdk;

namespace solnevo
{
	/// <summary>
	/// The BType log detail: the content of the operation, built as the MIVENIX analogues in
	/// BTypeLogJson.cs are, with BType's operation names (open, close, mask, cancel).
	/// </summary>
	public class BTypeLogDataInfoJson : Json<BTypeLogDataInfoJson>
	{
		public BTypeLogDataInfoContentJson cont = new BTypeLogDataInfoContentJson();

		/// <summary>
		/// MASK gives the content with the saved file and its size; any other op ignores them.
		/// </summary>
		public static BTypeLogDataInfoContentJson createContent(string address, string subject, string filename, int op, bool masked = false, string savedFilePath = null, long savedFileSize = 0L)
		{
			BTypeLogDataInfoContentJson cont = null;
			if (op == WEB_LOG_CONTENT_OP.MASK)
				cont = new BTypeLogDataInfoMaskedContentJson()
				{
					addr = address,
					user = subject,
					proc = new WEB_LOG_CONTENT_OP(op).toString(false),
					file = Path.GetFileName(filename) ?? "",
					savedFile = Path.GetFileName(savedFilePath),
					formattedSize = Core.highPrecisionByteSizeFormattedString(savedFileSize)
				};
			else cont = new BTypeLogDataInfoContentJson()
			{
				addr = address,
				user = subject,
				proc = new WEB_LOG_CONTENT_OP(op).toString(false),
				file = Path.GetFileName(filename) ?? ""
			};
			return cont;
		}
	}

	public class BTypeLogDataInfoContentJson : Json<BTypeLogDataInfoContentJson>
	{
		public string addr = "";
		public string user = "";
		public string proc = "";
		public string file = "";
	}

	public class BTypeLogDataInfoMaskingJson : BTypeLogDataInfoJson
	{
		public bool masking = false;
		[JsonProperty(PropertyName = "masked_file")] public BTypeLogDataInfoMaskedFileJson maskedFile = new BTypeLogDataInfoMaskedFileJson();
	}

	public class BTypeLogDataInfoMaskedFileJson : Json<BTypeLogDataInfoMaskedFileJson> { public int idx = 0; }
}
