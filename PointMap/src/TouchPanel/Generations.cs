namespace PointMap.TouchPanel
{
	public enum Generations
	{
		Gen2 = 0,
		Gen3 = 1
	}

	/// <summary>
	/// Flash depends on the FlashRate and Trigger parameters below.
	/// </summary>
	public enum ScreensaverMode
	{
		// all the 4 first bits off: No screensaver
		Off = 0,	

		// For EloSerialID and ControllerChip to be read 
		On = 3,
		
		Flash = 4,		// Flash random onscreen location (set Rate and trigger)
		Pattern = 5,	// BootLogo
	}

	/// <summary>
	/// Each value is a parameter code. Valid ranges differ per device, as listed above each member.
	/// </summary>
	public enum Parameter
	{
		// Voice Remote: { 0 - 15 }
		// ar-5403u: { 10 - 100 }
		Sensitivity = 0x00,

		// Voice Remote: { 20, 50, 100, 150, 200, 300, 500, 1000(1 sec), 5000(5 secs) }
		// ar-5403u: { 0 - 65535 } in milliseconds
		Trigger = 0x01,

		// Voice Remote: { 0 - 10 }
		// ar-5403u: { 0 - 4095}
		ADThreshold = 0x02,

		// Voice Remote: { 2, 50, 100, 250, 500, 750, 1000, 2000, 5000, 10000, 40000 } in milliseconds
		// ar-5403u: { 0, 50, 100, 250, 500, 750, 1000, 2000, 5000, 10000, 40000 } in milliseconds
		KeyRetrigger = 0x03,
		
		// Rate = 11. It's the speed of flashing in screensaver mode: Flash
		FlashRate = 0x04
	}
}
