using System;
using Xunit;

namespace CyveVo.CSharpIntegration.Tests
{
	public class TelemetryManagerTests : RuntimeTest
	{
		[Fact]
		public void RegistryCreatesFindsAndDestroysInstancesByID()
		{
			TelemetryManager Manager = TelemetryManager.GetInstance();
			Telemetry First = Manager.CreateTelemetryInstance();
			Telemetry Second = Manager.CreateTelemetryInstance();
			TelemetryStream FirstStream = Manager.CreateTelemetryStreamInstance();
			TelemetryStream SecondStream = Manager.CreateTelemetryStreamInstance();
			Assert.NotEqual(First.GetTelemetryInstanceID(), Second.GetTelemetryInstanceID());
			Assert.NotEqual(FirstStream.GetTelemetryStreamInstanceID(), SecondStream.GetTelemetryStreamInstanceID());

			Telemetry Found = Manager.GetTelemetryInstanceByID(Second.GetTelemetryInstanceID());
			Assert.Equal(Second.GetTelemetryInstanceID(), Found.GetTelemetryInstanceID());
			TelemetryStream FoundStream = Manager.GetTelemetryStreamInstanceByID(SecondStream.GetTelemetryStreamInstanceID());
			Assert.Equal(SecondStream.GetTelemetryStreamInstanceID(), FoundStream.GetTelemetryStreamInstanceID());

			UInt64 FirstID = First.GetTelemetryInstanceID();
			UInt64 FirstStreamID = FirstStream.GetTelemetryStreamInstanceID();
			Assert.True(Manager.DestroyTelemetryInstanceByID(FirstID));
			Assert.True(Manager.DestroyTelemetryStreamInstanceByID(FirstStreamID));
			Telemetry Destroyed = Manager.GetTelemetryInstanceByID(FirstID);
			TelemetryStream DestroyedStream = Manager.GetTelemetryStreamInstanceByID(FirstStreamID);
			Assert.False(Destroyed.IsValid() || DestroyedStream.IsValid());
			Assert.False(Manager.DestroyTelemetryInstanceByID(FirstID));
			Assert.False(Manager.DestroyTelemetryStreamInstanceByID(FirstStreamID));

			UInt64 SecondID = Second.GetTelemetryInstanceID();
			UInt64 SecondStreamID = SecondStream.GetTelemetryStreamInstanceID();
			Manager.Release();
			Telemetry Released = TelemetryManager.GetInstance().GetTelemetryInstanceByID(SecondID);
			TelemetryStream ReleasedStream = TelemetryManager.GetInstance().GetTelemetryStreamInstanceByID(SecondStreamID);
			Assert.False(Released.IsValid() || ReleasedStream.IsValid());
			Assert.True(Manager.CreateTelemetryInstance().GetTelemetryInstanceID() > SecondID);
		}
	};
}
