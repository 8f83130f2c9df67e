/*
 * Checks the registry: each new instance gets a distinct ID, lookup by ID gives a wrapper with the
 * same ID, and destroying or releasing leaves lookups returning invalid wrappers.
 */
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
			UInt64 FirstID = First.GetTelemetryInstanceID();
			UInt64 SecondID = Second.GetTelemetryInstanceID();
			UInt64 SecondStreamID = SecondStream.GetTelemetryStreamInstanceID();
			Assert.True(FirstID != SecondID && FirstStream.GetTelemetryStreamInstanceID() != SecondStreamID);

			Telemetry Found = Manager.GetTelemetryInstanceByID(SecondID);
			TelemetryStream FoundStream = Manager.GetTelemetryStreamInstanceByID(SecondStreamID);
			Assert.Equal((SecondID, SecondStreamID), (Found.GetTelemetryInstanceID(), FoundStream.GetTelemetryStreamInstanceID()));

			// After destruction the lookup gives an invalid wrapper and a second destroy of the
			// same ID returns false.
			Assert.True(Manager.DestroyTelemetryInstanceByID(FirstID));
			Telemetry Destroyed = Manager.GetTelemetryInstanceByID(FirstID);
			Assert.False(Destroyed.IsValid() || Manager.DestroyTelemetryInstanceByID(FirstID));
			// Destroying through a wrapper also invalidates that wrapper.
			Assert.True(Manager.DestroyTelemetryInstance(Second) && !Second.IsValid());

			// Release destroys every instance left, so even a stream never destroyed is no longer
			// found.
			Manager.Release();
			TelemetryStream Released = Manager.GetTelemetryStreamInstanceByID(SecondStreamID);
			Assert.False(Released.IsValid());
		}
	};
}
