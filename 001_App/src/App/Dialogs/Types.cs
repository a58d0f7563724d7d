/*
 * Declares three internal enums with consecutive values starting at zero: an eight-step precision
 * scale, seven channels, and eight stages from Ready to Done.
 */
namespace App.Dialogs;

internal enum Precision
{
	Low = 0,
	LowMedium = 1,
	Medium = 2,
	HighMedium = 3,
	High = 4,
	VeryHigh = 5,
	Extreme = 6,
	Maximum = 7,
}

internal enum Channel
{
	Primary = 0,
	PrimaryAlt = 1,
	Secondary = 2,
	SecondaryAlt = 3,
	Tertiary = 4,
	TertiaryAlt = 5,
	Quaternary = 6,
}

internal enum Stage
{
	Ready = 0,
	Loading = 1,
	Active = 2,
	Pausing = 3,
	Paused = 4,
	Resuming = 5,
	Finishing = 6,
	Done = 7,
}
