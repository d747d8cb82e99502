/// <summary>
/// Game-wide enumerations: knight stream modes, directions, menus, castle types, factions, scale
/// types, upgrade kinds and ad types.
/// </summary>
public enum KnightStreamModes
{
	Forward = 0,
	Backward,
	SendKnight,
	BattleStream,
	BattleCastle,
	Cutted
}

public enum Directions
{
	Left = 0,
	Right
}

public enum Menus
{
	MainMenu = 0,
	LevelGenerator,
	Credits
}

public enum CastleTypes
{
	Small = 0,
	Medium,
	Large,
	LargeMake,
	MediumFortLargeMake,
	LargeFortLargeMake,
	Gold
}

public enum Factions
{
	Gray = 0,
	Green,
	Red,
	Blue,
	Purple,
	Yellow
}

public enum ScaleType
{
	Normal = 0,
	Small,
	VerySmall
}

public enum UpgTypes
{
	ArcherCnt = 0,
	ArcherDmg,
	ArcherRng,
	ArcherFireR,
	KnightDmg,
	KnightCnt,
	KnightHealth,
	
	/// <summary>
	/// Count is not an upgrade but the number of kinds (7); Upgrades loops up to it and indexes its
	/// parallel lists in this order.
	/// </summary>
	Count
}

public enum AdTypes
{
	RewardedVideo = 0,
	Video,
	Banner
}
