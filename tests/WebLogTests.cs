// Job 20: the audit log of an export reaches the web service (stand-in: stubs/web), through
// BTypeWebLogger and MIVENIXWebLogger, and the error paths the clients handle.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using sdk;
using solnevo;
using WebServiceStandIn;
using Xunit;

namespace tests
{
	// one class: the loggers share WebClientSharedSection, so these run one after the other (and
	// apart from the other tests that open clips, which fill it too)
	[Collection("DataContext")]
	public class WebLogTests : IDisposable
	{
		private readonly WebService _service = new WebService().start();
		private readonly WebClientSharedSection _shared = Singleton<WebClientSharedSection>.get();
		private readonly string _section = Path.GetTempFileName();
		private readonly Clip _clip;

		public WebLogTests()
		{
			// the clip opened as ClipReader opens it puts its cameras, file name and web log user
			// data (serial, site) in the shared section; the clip copy window the masked flag
			var path = Clips.ThreeCameras().UserData(0, "R-0042&&3").UserData(1, "site-7").Save(Path.Combine(Clips.Dir(), "lobby.clp"));
			bool opened;
			(_clip, _, opened) = Clips.Open(path, "pw");
			Assert.True(opened && _clip.updateNumberedUserData());
			_shared.User = "operator";
			_shared.Masked = true;
			File.WriteAllBytes(_section, new byte[1500]);
		}

		public void Dispose()
		{
			_clip.close();
			_service.Dispose();
			File.Delete(_section);
		}

		// built as ClipCopyWindow builds it when a section is finished
		private MIVENIXLogJson mivenixLog() => new MIVENIXLogJson(_shared.User, _shared.ClipFileName, _shared.LocalAddress,
			(int)MIVENIXLogJson.OPERATION.COPY, _shared.Masked, _section, new FileInfo(_section).Length);
		private BTypeLogJson bTypeLog() => new BTypeLogJson(_shared.User, _shared.ClipFileName, _shared.LocalAddress,
			(int)MIVENIXLogJson.OPERATION.COPY, _shared.Masked, _section, new FileInfo(_section).Length, null);

		[Fact]
		public void BTypeLogReachesTheService()
		{
			var logger = new BTypeWebLogger(_service.BaseUrl).setAccessToken("token-b");
			Assert.True(logger.fetchPublicKey());
			Assert.True(bTypeLog().sendBy(logger));

			var arrived = _service.Requests.Last();
			Assert.Equal("/log/send", arrived.Path);
			Assert.Equal("token-b", arrived.Headers["x-access-token"]);
			var log = JObject.Parse(arrived.Body);
			Assert.Equal("R-0042", (string)log["id"]);
			Assert.Equal("site-7", (string)log["logs"]["device"]);
			Assert.Equal(3, (int)log["logs"]["detail"]["masked_file"]["idx"]);
			Assert.Equal("mask", (string)log["logs"]["detail"]["cont"]["proc"]);
			Assert.Equal("lobby.clp", (string)log["logs"]["detail"]["cont"]["file"]);
			Assert.Equal(Path.GetFileName(_section), (string)log["logs"]["detail"]["cont"]["mask_file"]);
		}

		[Fact]
		public void MIVENIXLogReachesTheServiceEncrypted()
		{
			var logger = new MIVENIXWebLogger(_service.BaseUrl);
			Assert.True(logger.fetchPublicKey());
			Assert.True(mivenixLog().sendBy(logger));

			var arrived = _service.Requests.Last();
			Assert.Equal("/history", arrived.Path);
			Assert.NotNull(JObject.Parse(arrived.Body)["enc_key"]);
			var log = JObject.Parse(arrived.Opened);
			Assert.Equal("R-0042", (string)log["data"]["r_serial"]);
			Assert.Equal(3, (int)log["data"]["info"]["masked_file"]["idx"]);
			Assert.Equal("operator", (string)log["data"]["info"]["cont"]["usr_info"]["id"]);
			Assert.Equal(Path.GetFileName(_section), (string)log["data"]["info"]["cont"]["mask_file"]);
		}

		[Fact]
		public void ServiceRefusingCallsFnOnSendFailure()
		{
			int failures = 0;
			var logger = new BTypeWebLogger(_service.BaseUrl) { FnOnSendFailure = () => failures++ };
			_service.Refuse = true;

			Assert.False(bTypeLog().sendBy(logger));
			Assert.Equal(1, failures);
		}

		[Fact]
		public void WrongAuthKeyIsRefused()
		{
			_service.WrongAuthKey = true;
			Assert.False(new BTypeWebLogger(_service.BaseUrl).setAccessToken("token-b").fetchPublicKey());
		}

		[Fact]
		public void UnreachableServiceCallsFnOnSendFailure()
		{
			int failures = 0;
			var logger = new MIVENIXWebLogger(_service.BaseUrl) { FnOnSendFailure = () => failures++ };
			_service.stop();

			Assert.False(mivenixLog().sendBy(logger));
			Assert.Equal(1, failures);
		}
	}
}
