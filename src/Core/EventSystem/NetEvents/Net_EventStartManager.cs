using UnityEngine;

using UnityEngine.Networking;

public class Net_EventStartManager
{
	static int curEventIndex = -1;
	static bool needInitOne = true;
	static float timeBetweenRaces = 2000; // первая встреча между гонками будет ровно через 30+2 секунды, последующие через гонка-nowtime +30 секунд
	internal static float lastTimeStartEvent;
	internal static UNet_Settings.Mode curMode;

	internal static void StartEventIfNeed()
	{
		// Times are in ms. The first start happens right away (needInitOne). After that, a start
		// needs 30000 + timeBetweenRaces since the last one, e.g. 30000 + 2000 = 32 s.
		if (nTime.NetworkTimeCached - lastTimeStartEvent > 30000 + timeBetweenRaces || needInitOne)
		{
			if (nHelp.isEmpty<EventsList>(EventsList.instances))  // на сервере всегда будет один объект списка - он добавляется вручную на сцену
				return;


			if (UNet_Settings.me) 
			{
				if ((int)UNet_Settings.me.lockMode == 0)
					return;
			}
			else
				return;

			// While any event is not yet complete, the timer is moved to now, so the next event
			// waits a full interval after it ends.
			if (Net_BaseEvent.isLockMode())
				foreach (Net_BaseEvent item in Net_BaseEvent.instances)
				{
					if (item.state != Net_BaseEvent.CurState.Complite) // значит есть запущенная гонка, уже обновили  лас тайм, поэтому пропускаем
					{
						lastTimeStartEvent  = nTime.NetworkTimeCached;
						return;
					}
				}

			// a race takes its cars from the car pool (CarEngine.GetEnginesForRade keeps what it finds): it opens once the pool has loaded them all
			if ((UNet_Settings.me.lockMode == UNet_Settings.Mode.Race || UNet_Settings.me.lockMode == UNet_Settings.Mode.RaceParcur) && ControlArray.byType(ControlArray.Type.Car).controls.Exists(c => !c.isLoaded()))
				return;
			curEventIndex++;

			UNet_Settings.Mode mode = UNet_Settings.me.lockMode;
			// This is stamped before the mode check, so an unknown mode also waits a full interval
			// before the next attempt.
			lastTimeStartEvent = nTime.NetworkTimeCached;
			curMode = mode;

			needInitOne = false;
				
			GameObject go = null;

			if (mode == UNet_Settings.Mode.Race ||
			    mode == UNet_Settings.Mode.RaceParcur)
			{				
				go = GameObject.Instantiate(NetManager.me.netRace).gameObject;	
			}
			else if (mode == UNet_Settings.Mode.CS || mode == UNet_Settings.Mode.CS_Sur)
			{
				go = GameObject.Instantiate(NetManager.me.netCS).gameObject;

			}
			else
			{
				Debug.LogError("Unknow EventType for launch: " + mode);
				return;
			}


			NetworkServer.Spawn(go.gameObject);

			// Once NetManager.curCount exceeds 5, later gaps become 60 s. Nothing here lowers the
			// gap again.
			if (NetManager.curCount > 5)
				timeBetweenRaces = 60000;


		}


	}

}
