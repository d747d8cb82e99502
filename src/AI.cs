/*
 * Runs the computer player for one faction on a timer. Each tick it walks the faction's castles.
 * For each castle it makes one pass over the neighbouring castles, noting candidates and opening,
 * keeping or trimming knight streams as it goes. It then acts on those candidates and buys
 * upgrades. Two values span castles within a tick: castlesCanAttack, raised when a castle that is
 * not a gold mine touches another faction, and the gold-mine castle recorded during the pass,
 * which is handled after every castle is done.
 */
using UnityEngine;
using System.Collections.Generic;

public class AI : MonoBehaviour {

	public Factions faction;
    public int money;
	private Upgrades upgrades;

	private List<Castle> myCastles = new List<Castle>();

	private bool castlesCanAttack = true;
	/// <summary>
	/// Weight that turns upgrades into knight-equivalent strength: a castle with 30 knights and 2
	/// upgrades counts as 30 + 2*25 = 80.
	/// </summary>
	private int upgEqualsKnights = 25;
	/// <summary>
	/// Each faction gets its own period (Red 3s, Blue 3.5s, Purple 2.5s, Yellow 2.75s). A faction
	/// outside these four never has UpdateMe scheduled, so it never acts.
	/// </summary>
	private void Start(){

		upgrades = GameMaster.instance.upgrades;

		if(faction == Factions.Red){
			InvokeRepeating("UpdateMe", 3f, 3f);
		} else if(faction == Factions.Blue){
			InvokeRepeating("UpdateMe", 3.5f, 3.5f);
		} else if(faction == Factions.Purple){
			InvokeRepeating("UpdateMe", 2.5f, 2.5f);
		} else if(faction == Factions.Yellow){
			InvokeRepeating("UpdateMe", 2.75f, 2.75f);
		}
	}

	private void UpdateMe(){

		// While paused the tick returns at once, but InvokeRepeating keeps calling it.
		if(Settings.gamePaused) return;

		// Re-fetched every tick rather than cached, so the list reflects current ownership.
		myCastles = GameMaster.instance.GetFactionCastles(faction);
		if(myCastles.Count == 0) return;

		// Reset each tick; only castles seen during this tick's pass can raise it again.
		castlesCanAttack = false;
		// Goldmine Stuff

		bool goldMineFound = false;
		bool mineCastleNearby = false;

		Castle goldMine = null;
		GameObject goldMineTarget = null;

		for(int i = 0; i < myCastles.Count; i++){

			List<OtherCastle> otherCastles = myCastles[i].otherCastles;
			// Knights this castle can still commit; each stream opened below subtracts its path
			// cost.
			int availableCnt = myCastles[i].knightCount;
			int distance = 0;
			bool allEqual = true;
			List<KnightStream> friendly = new List<KnightStream>();
			// Index into otherCastles of the weakest reachable castle of another faction; -1 means
			// none found yet.
			int leastKnightsCastle = -1;

			// Sums knight-equivalent strength of castles this castle already targets that belong
			// to another faction, so an attack must outweigh enemies already engaged.
			int totalEnemyCnt = 0;
			foreach(Castle tc in myCastles[i].targetCastles){
				if(tc.faction != faction){
					totalEnemyCnt += tc.knightCount + (tc.upgCnt * upgEqualsKnights);
				}
			}

			int myCnt = myCastles[i].knightCount + (myCastles[i].upgCnt * upgEqualsKnights);

			// Support
			bool supportFound = false;
			int supportInd = 0;

			// Attack
			bool targetFound = false;
			int targetInd = 0;

			// Help
			bool helpFound = false;
			int helpInd = 0;

			// Mining
			bool mineFound = false;
			int mineInd = 0;

			// Each neighbour is tested against every category in one pass, and each category keeps
			// only its first match.
			for(int j = 0; j < otherCastles.Count; j++){

				Castle otherCastle = otherCastles[j].castle;

				// Neighbours not reachable on foot are skipped for every category, including the
				// gold-mine search.
				if(!otherCastles[j].canWalk) continue;
				// Path cost in knights plus a margin of 10: a distance of 12 with knightLength 0.5
				// and scaleFactor 1 gives ceil(24) + 10 = 34.
				distance = Mathf.CeilToInt((otherCastles[j].distance/Settings.knightLength * Settings.scaleFactor))+10;

				// The stream this castle already sends to the neighbour, looked up in the
				// neighbour's incoming list; null if there is none.
				KnightStream friendlyStream = otherCastle.incomingStreams.Find(x => x.castle == myCastles[i]);
				
				// I support castle
				if(!supportFound && otherCastle.isAttacking && otherCastle.knightCount < otherCastle.maxKnightCount-5){
					// Neighbours qualify as support, help or target only while more than 5 knights
					// below capacity.
					supportFound = true;
					supportInd = j;
				}
				// I need support
				else if(!helpFound && otherCastle.isUnderAttack && otherCastle.knightCount < otherCastle.maxKnightCount-5){
					helpFound = true;
					helpInd = j;
				}
				// Supporting but not by me
				else if(!targetFound && otherCastle.isSupporting && otherCastle.knightCount < otherCastle.maxKnightCount-5 && myCastles[i].incomingStreams.Find(
					x => x.castle == otherCastle) == null){

					// A neighbour that is supporting someone but has no stream into this castle.
					targetFound = true;
					targetInd = j;

				}

				// First reachable gold mine that is not full, whatever its faction.
				if(!mineFound && otherCastle.isGoldMine && otherCastle.knightCount != otherCastle.maxKnightCount){
					mineFound = true;
					mineInd = j;
				}

				if(friendlyStream != null){
					// allEqual stays true only when every reachable neighbour is of this faction
					// and receives no stream from here.
					allEqual = false;
					if(otherCastle.faction == faction){
						// Streams into own-faction castles are collected for the trimming pass
						// after the scan.
						friendly.Add(friendlyStream);
					} else {
						
						if(!myCastles[i].isGoldMine){
							castlesCanAttack = true;
						}
					}

					// Cut unneeded knights
					if(otherCastle.faction == Factions.Gray && myCastles[i].isUnderAttack && 
						otherCastle.knightCount > (int)(myCastles[i].knightCount*0.25f)){
						// Trims a stream into a Gray castle while this castle is under attack and
						// the target holds over a quarter of its knights: with 40 knights here, a
						// Gray castle with 11 (more than 10) qualifies.
						CleverKnightstreamCut(myCastles[i], friendlyStream);
					} else {

						// Cuts the stream at its last index if the knights already in it deal more
						// damage than the target's knights plus 2 can absorb. Example: target has
						// 3 knights with max health 2, so (3+2)*2 = 10; 6 knights at damage 1 give
						// 2*6 = 12, which is more.
						if(((otherCastle.knightCount+2)*otherCastle.knightMaxHealth) < 
							(myCastles[i].knightDamage+1)*friendlyStream.knights.Count){
							myCastles[i].CutKnightStreamFromIndex(friendlyStream.gameObject, friendlyStream.knights.Count-1);
						} else if(myCastles[i].isGoldMine && !goldMineFound){
							// The first gold-mine castle that has any outgoing stream is recorded
							// for the end-of-tick handling.
							goldMineFound = true;
							goldMine = myCastles[i];
						} else if(otherCastle.faction != faction && !myCastles[i].isGoldMine && 
							myCastles[i].knightCount < myCastles[i].maxKnightCount*0.25f){

							// A weak castle (below a quarter of capacity) attacking another
							// faction pulls part of its stream back.
							CleverKnightstreamCut(myCastles[i], friendlyStream);
						}


					}

					// Enemy
				} else if(otherCastle.faction != faction){

					// Reached for neighbours of another faction (Gray included) that get no stream
					// from here.
					allEqual = false;

					if(!myCastles[i].isGoldMine){
						castlesCanAttack = true;
					}

					// I need help and castle has n incoming arrows
					if(myCastles[i].isUnderAttack && 
						myCastles[i].incomingStreams.Find(x => x.castle == otherCastle) != null){

						// Counter-attacks a neighbour that is streaming into this castle while it
						// is under attack. The break ends the scan, so later neighbours are not
						// checked for any category, the gold mine included.
						availableCnt -= distance;
						myCastles[i].CreateKnightStream(otherCastles[j].obj);
						break;
					}

					// If I can attack but is better for other castle
					if(distance <= availableCnt){

						// Only castles whose path cost fits availableCnt get here. A gold-mine
						// castle remembers the first such castle as a target, used at the end of
						// the tick if no castle can attack.
						if(myCastles[i].isGoldMine && !goldMineFound && !mineCastleNearby){
							goldMine = myCastles[i];
							goldMineTarget = otherCastles[j].obj;
							mineCastleNearby = true;
						}

						// Find castle with least knights near our needed distance
						int otherCnt = otherCastle.knightCount + (otherCastle.upgCnt*upgEqualsKnights);
						int leastCnt = 0;

						if(leastKnightsCastle != -1){
							leastCnt = otherCastles[leastKnightsCastle].castle.knightCount +
								otherCastles[leastKnightsCastle].castle.upgCnt*upgEqualsKnights;
						}
						// A neighbour replaces the current weakest if it is more than 5 weaker, or
						// within 5 and Gray while the current one is not. Against 40: 34 replaces
						// (34 < 35), and 37 replaces only if it is Gray and 40 is not.
						if(leastKnightsCastle == -1 || otherCnt < leastCnt - 5 ||
							Mathf.Abs(otherCnt - leastCnt) < 6 && otherCastle.faction == Factions.Gray && 
							otherCastles[leastKnightsCastle].castle.faction != Factions.Gray){

							leastKnightsCastle = j;
						}

						// Attack here
						if(totalEnemyCnt + otherCastle.knightCount + (otherCastle.upgCnt*upgEqualsKnights) + 10 < myCnt && !myCastles[i].isGoldMine){
							// Attacks when this castle outweighs the target plus all enemies
							// already engaged plus 10: myCnt 100 against 40 engaged and a target
							// of 45 gives 95 < 100, so it attacks and ends the scan.
							availableCnt -= distance;
							myCastles[i].CreateKnightStream(otherCastles[j].obj);
							break;
						}
					}

				}
			}

			// Full castle sends knights to the gold mine
			if(mineFound && myCastles[i].knightCount >= myCastles[i].maxKnightCount - 5){
				// A castle within 5 of capacity feeds the gold mine found in the scan, unless the
				// mine is already full.
				if(otherCastles[mineInd].castle.knightCount < otherCastles[mineInd].castle.maxKnightCount){
					myCastles[i].CreateKnightStream(otherCastles[mineInd].obj);
				}
			}

			// With only friendly neighbours and no streams, priority is help, then support, then
			// target. The path cost is recomputed because distance still holds the last scanned
			// neighbour's value.
			if(allEqual){
				// supporting
				if(!myCastles[i].isGoldMine){
					if(helpFound){
						distance = Mathf.CeilToInt((otherCastles[helpInd].distance/Settings.knightLength * Settings.scaleFactor))+10;
						if(distance <= availableCnt){
							availableCnt -= distance;
							myCastles[i].CreateKnightStream(otherCastles[helpInd].obj);
						}
					} else if(supportFound){

						distance = Mathf.CeilToInt((otherCastles[supportInd].distance/Settings.knightLength * Settings.scaleFactor))+10;
						if(distance <= availableCnt){
							availableCnt -= distance;
							myCastles[i].CreateKnightStream(otherCastles[supportInd].obj);
						}
					} else if(targetFound){
						distance = Mathf.CeilToInt((otherCastles[targetInd].distance/Settings.knightLength * Settings.scaleFactor))+10;
						if(distance <= availableCnt){
							availableCnt -= distance;
							myCastles[i].CreateKnightStream(otherCastles[targetInd].obj);
						}
					}
				}

			} else {

				if(!myCastles[i].isGoldMine){
					Castle leastCastle = null;
					bool leastCastleTargeted = false;
					if(leastKnightsCastle != -1){
						leastCastle = otherCastles[leastKnightsCastle].castle;
					}

					// Considered only while this castle targets no castle outside Gray and its own
					// faction.
					if(leastKnightsCastle != -1 && myCastles[i].targetCastles.Find(
						x => x.faction != Factions.Gray && x.faction != faction) == null){
						
						// The weakest castle is taken only if no current target is comparable. If
						// it is Gray, no current Gray target may have 10 or fewer knights more
						// than it (a target with 35 against 20 gives 25 <= 20, false, so it
						// proceeds). If it is not Gray, no current target may be within 15 knights
						// of it.
						if(leastCastle.faction == Factions.Gray && myCastles[i].targetCastles.Find(x => x.knightCount-10 <= leastCastle.knightCount 
							&& x.faction == Factions.Gray) == null ||
							leastCastle.faction != Factions.Gray && myCastles[i].targetCastles.Find(x => x.knightCount-15 <= leastCastle.knightCount) == null){

							// Before switching, streams to other Gray targets that are over 20%
							// full are trimmed.
							List<Castle> oldTargetCastles = myCastles[i].targetCastles.FindAll(x => x != otherCastles[leastKnightsCastle].castle && x.faction == Factions.Gray);
							for(int cntr = 0; cntr < oldTargetCastles.Count; cntr++){
								if((float)oldTargetCastles[cntr].knightCount/(float)oldTargetCastles[cntr].maxKnightCount > 0.20f){
									KnightStream stream = myCastles[i].knightStreams.Find(x => x.targetCastle == oldTargetCastles[cntr]);
									CleverKnightstreamCut(myCastles[i], stream);
								}
							}

							myCastles[i].CreateKnightStream(otherCastles[leastKnightsCastle].obj);
							leastCastleTargeted = true;
						}
					}

					// Sends help only when no new target was taken and this castle is within 5 of
					// capacity.
					if(!leastCastleTargeted && helpFound && myCastles[i].knightCount >= myCastles[i].maxKnightCount - 5){
						distance = Mathf.CeilToInt((otherCastles[helpInd].distance/Settings.knightLength * Settings.scaleFactor))+10;
						if(distance <= availableCnt){
							availableCnt -= distance;
							myCastles[i].CreateKnightStream(otherCastles[helpInd].obj);
						}
					}
				}
				// cutting unneeded arrows
				for(int j = 0; j < friendly.Count; j++){

					// Only the stream to the top-priority neighbour is kept. A mine stream
					// survives only while this castle is at least 90% full. A support stream is
					// cut once the supported castle is within 5 of capacity.
					if(helpFound){
						if(friendly[j].target != otherCastles[helpInd].obj){
							CleverKnightstreamCut(myCastles[i], friendly[j]);
						}
					} else if(mineFound){
						
						if(friendly[j].target != otherCastles[mineInd].obj || myCastles[i].knightCount/(float)myCastles[i].maxKnightCount < 0.9f){
							CleverKnightstreamCut(myCastles[i], friendly[j]);
						}

					} else if(supportFound){
						if(friendly[j].target != otherCastles[supportInd].obj || otherCastles[supportInd].castle.knightCount > otherCastles[supportInd].castle.maxKnightCount-5){
							CleverKnightstreamCut(myCastles[i], friendly[j]);
						}
					} else if(targetFound){
						if(friendly[j].target != otherCastles[targetInd].obj){
							CleverKnightstreamCut(myCastles[i], friendly[j]);
						}
					}
				}
			}

			// Upgrades

			int aiMoney = GameMaster.instance.GetMoney(faction);

			// Gold mines buy no upgrades.
			if(myCastles[i].isGoldMine) continue;
			// Castle count
			if(myCastles[i].knightCount+5 >= myCastles[i].maxKnightCount &&
				myCastles[i].upgsPurchased[(int)UpgTypes.KnightCnt] <= upgrades.maxKnightCntUpg &&
				aiMoney >= upgrades.knightCntUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightCnt]].price){
				// The castle's purchase count for a type indexes the next entry in that type's
				// price table. At most one branch of this chain runs per castle per tick.
				Upgrade upg = upgrades.knightCntUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightCnt]];
				GameMaster.instance.AddMoney(faction, -upg.price);
				aiMoney -= upg.price;
				myCastles[i].IncreaseKnightCount(upg.maxKnightCount);

			// Castle Damage
			} else if(myCastles[i].isAttacking &&
				myCastles[i].upgsPurchased[(int)UpgTypes.KnightDmg] <= upgrades.maxKnightDmgUpg &&
				aiMoney >= upgrades.knightDmgUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightDmg]].price){
				Upgrade upg = upgrades.knightDmgUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightDmg]];
				GameMaster.instance.AddMoney(faction, -upg.price);
				aiMoney -= upg.price;
				myCastles[i].IncreaseKnightDamage(upg.knightDamage);

			// Castle health
			} else if(myCastles[i].isUnderAttack &&
				myCastles[i].upgsPurchased[(int)UpgTypes.KnightHealth] <= upgrades.maxKnightHealthUpg &&
				aiMoney >= upgrades.knightHealthUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightHealth]].price){
				Upgrade upg = upgrades.knightHealthUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.KnightHealth]];
				GameMaster.instance.AddMoney(faction, -upg.price);
				aiMoney -= upg.price;
				myCastles[i].IncreaseKnightHealth(upg.knightHealth);

			// Turret 
			} else if(myCastles[i].isUnderAttack){

				if(myCastles[i].upgsPurchased[(int)UpgTypes.ArcherCnt] <= upgrades.maxArcherCntUpg &&
					aiMoney >= upgrades.archerCntUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherCnt]].price){
					Upgrade upg = upgrades.archerCntUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherCnt]];
					GameMaster.instance.AddMoney(faction, -upg.price);
					// The local money copy is reduced so the archer upgrade below sees what is
					// left; it is re-read from GameMaster for the next castle.
					aiMoney -= upg.price;
					myCastles[i].AddArcher();
				}

				// Turret upgrade
				if(myCastles[i].archers.Count > 0){

						// Archer stats are tried in the order damage, range, fire rate; only the
						// first affordable one is bought.
						if(myCastles[i].upgsPurchased[(int)UpgTypes.ArcherDmg] <= upgrades.maxArcherDmgUpg &&
							aiMoney >= upgrades.archerDmgUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherDmg]].price){
							Upgrade upg = upgrades.archerDmgUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherDmg]];
							GameMaster.instance.AddMoney(faction, -upg.price);
							aiMoney -= upg.price;
							myCastles[i].IncreaseArcherDamage(upg.archerDamage);
						} else if(myCastles[i].upgsPurchased[(int)UpgTypes.ArcherRng] <= upgrades.maxArcherRngUpg &&
							aiMoney >= upgrades.archerRngUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherRng]].price){
							Upgrade upg = upgrades.archerRngUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherRng]];
							GameMaster.instance.AddMoney(faction, -upg.price);
							aiMoney -= upg.price;
							myCastles[i].IncreaseArcherRange(upg.archerRange);
						} else if(myCastles[i].upgsPurchased[(int)UpgTypes.ArcherFireR] <= upgrades.maxArcherFireRUpg &&
							aiMoney >= upgrades.archerFireRUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherFireR]].price){
							Upgrade upg = upgrades.archerFireRUpgrades[myCastles[i].upgsPurchased[(int)UpgTypes.ArcherFireR]];
							GameMaster.instance.AddMoney(faction, -upg.price);
							aiMoney -= upg.price;
							myCastles[i].IncreaseArcherFireRate(upg.archerFireRate);
						}
					}
			}
		}

		// gold minings
		if(castlesCanAttack && goldMineFound){

			// Runs only if some castle faces another faction and a streaming gold mine was
			// recorded. An unthreatened mine calls GetKnightsFromStreams. Otherwise it cuts each
			// stream to a castle outside Gray and its own faction that is not itself streaming
			// into the mine.
			if(!goldMine.isUnderAttack){
				goldMine.GetKnightsFromStreams();
			} else {

				List<KnightStream> streams = goldMine.knightStreams.FindAll(
					x => x.targetCastle.faction != Factions.Gray && x.targetCastle.faction != faction);

				for(int i = streams.Count-1; i >= 0; i--){
					if(goldMine.incomingStreams.Find(x => x.castle == streams[i].targetCastle) == null){
						goldMine.CutKnightStreamFromIndex(streams[i].gameObject, 0);
					}
				}
			}
		}
		// Send mine castle

		if(!castlesCanAttack && !goldMineFound && goldMine != null && goldMineTarget != null){
			// When no castle faces another faction, the gold mine recorded during the scan sends
			// knights to its remembered target.
			goldMine.CreateKnightStream(goldMineTarget);
		}
	}

	/// <summary>
	/// Trims a stream so the castle can refill toward 80% capacity. At or above 80% it cuts at the
	/// last index; otherwise it cuts by the shortfall from the end. Example: max 50 and 30 knights
	/// give a shortfall of 40 - 30 = 10, so a 25-knight stream is cut at 24 - 10 = 14.
	/// </summary>
	private void CleverKnightstreamCut(Castle castle, KnightStream knightstream){
		if((float)castle.knightCount/castle.maxKnightCount >= 0.8f){
			castle.CutKnightStreamFromIndex(knightstream.gameObject, knightstream.knights.Count-1);
		} else {
			int cutIndex = knightstream.knights.Count-1-((int)(castle.maxKnightCount*0.8f) - castle.knightCount);
			castle.CutKnightStreamFromIndex(knightstream.gameObject, cutIndex);
		}
	}
}
