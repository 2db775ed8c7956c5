/*
 * Measures where the player spends time and reports it in two ways. UpCurWhere reads scene
 * singletons to classify the current place, then keeps a session record of place, extra info, car
 * and online flag. It sends that record through bend_Client whenever any of these values changes,
 * or when its seconds pass the client's limit. Update separately adds minutes to per-place totals,
 * sends them as a "Where2" event every five counted minutes, and saves them to PlayerPrefs so
 * Awake can restore them after a restart.
 */
using UnityEngine;
using UnityEngine.Analytics;




public class AnaliticsWhere {
	internal const string state_FreeOffline = "free_offline";
	internal const string state_CopsOffline = "cops_offline";
	internal const string state_FreeOnline = "free_online";
	internal const string state_Garage = "garage";
	internal const string state_Garage_Esc = "garage_esc";
	internal const string state_Mission = "mis";
	internal const string state_Online_Net_Race = "net_race";
	internal const string state_Online_Net_CS= "net_cs";
	internal const string state_Online_Net_Sur = "net_sur";
	internal const string state_EditPlayer = "edit_player";
	internal const string state_Loading = "loading";
	internal const string state_LoadMisc = "load_misc";

	float game;
	float race;
	float raceTime;
	float mission;
	float online;
	float garage;
	float garageStreet;
	float garageOnline;


	float last_time_up;

	float onlineRace;

	float last_send;
	float last_save;

	int up_skip;


	bend_SessionWhere _curSessionWhere;

	/// <summary>
	/// Works in batches of at least one second of accumulated elapseMs. For example, at 16 ms per
	/// call the body runs on the 63rd call with 1008 ms and adds 1.008 s.
	/// </summary>
	internal void UpCurWhere(float elapseMs, bool inFocus){

		if(!Nuligine.me)return;//игра выгружается, или еще не загрузилась


		lastMs_UpWhere += elapseMs;
		if(lastMs_UpWhere<1000){
			return;
		}
		

		string curCar = GetCurCarName();
		string playInfo = string.Empty;
		string new_Where = GetCurWhere( ref curCar, ref playInfo);


		if(_curSessionWhere==null ){
			_curSessionWhere = new bend_SessionWhere(){online = NetManager.isOnlineClient, name= new_Where, info=playInfo, car=curCar};
		}
		if(_curSessionWhere.name!=new_Where || _curSessionWhere.info!=playInfo||_curSessionWhere.car!=curCar || _curSessionWhere.online != NetManager.isOnlineClient){
			// The finished record is sent with its own seconds. The new record starts at zero and
			// then receives the current batch, so that second counts toward the new place.
			bend_Client.SendWhereOrCache(_curSessionWhere);


			_curSessionWhere = new bend_SessionWhere(){name= new_Where, info=playInfo, car=curCar,  online = NetManager.isOnlineClient};
		}

		_curSessionWhere.sec+=lastMs_UpWhere*0.001f;
		lastMs_UpWhere=0;


		if(_curSessionWhere.sec>bend_Client.sendWhereAfterSec){
			
			// A long stay is split into several sends of about sendWhereAfterSec each, reusing the
			// same record with its seconds reset.
			bend_Client.SendWhereOrCache(_curSessionWhere);
			_curSessionWhere.sec =0;
		}
	}



	float lastMs_UpWhere;



	public static void SendMiscLoadingTime(float sec){

		// Sent as a one-off record outside the running session; for example, 130 s is sent as 100
		// and a negative time as 0.
		bend_SessionWhere mis = new bend_SessionWhere(){name= state_LoadMisc, sec=Mathf.Clamp(sec, 0, 100)};

		bend_Client.SendWhereOrCache(mis);

	}


	string GetCurCarName(){
		PlayerControl pc = PlayerControl.curPlyaer;
		if(pc && pc.parent_control){
			return pc.parent_control.name;
		}

		return string.Empty;
	}

	/// <summary>
	/// Checks places in a fixed priority: garage, player editor, mission, online race, loading,
	/// free online, police chase, free offline. curCar is replaced only in the garage; playInfo
	/// receives the level name, map name or star count.
	/// </summary>
	string GetCurWhere(ref string curCar, ref string playInfo){
		if(CarGarageUI.me){
			curCar = CarGarageUI.me.car.name;
			return MenuEsc.me? state_Garage_Esc : state_Garage;
		}else if(EditPlayer_UI.me){
			return state_EditPlayer;

		}else if(MissionBase.me){

			playInfo = MissionBase.me.eventDataItem?MissionBase.me.eventDataItem.LevelName:"";

			return state_Mission;
		}else{//независом активна ли игра.

			if(NetManager.isOnlineClient){

				Net_BaseEvent inRace = Net_BaseEvent.curUserInRaceInst;
					if(inRace){
						playInfo = inRace.mapName;
						if(inRace is NetRace)return state_Online_Net_Race;
						if(inRace && inRace is Net_CS)return ((Net_CS)inRace).isSurvivalMode? state_Online_Net_Sur : state_Online_Net_CS;
						if(inRace)return "ERR, UnknowOnlineState: "+inRace.name;
					}
				
			}

			if(Loading.me){
				return state_Loading;
			}


			if(NetManager.isOnlineClient){
				return state_FreeOnline;
			}



			if(PoliceManager.me && PoliceManager.me.Stars>0){
				playInfo = GetPoliceStartCountStr(PoliceManager.me.Stars);
				return state_CopsOffline;
			}

			return state_FreeOffline;

		}
		


	}

	/// <summary>
	/// Returns "star_" followed by i for any value; for example, 3 gives "star_3".
	/// </summary>
	string GetPoliceStartCountStr(int i){
		 
		if(i==0) return "star_0";
		if(i==1) return "star_1";
		if(i==2) return "star_2";
		if(i==3)  return "star_3";
		if(i==4) return "star_4";
		if(i==5) return "star_5";
		if(i==6) return "star_6";
		return "star_"+i;
	}

	internal void Update(float ms, bool nowInFocus){

		// Runs the body only on every 1000th call, so dif spans many frames.
		if((++up_skip)<1000)return;
		up_skip=0;

		// Converts milliseconds to minutes; for example, 120000 after 60000 gives 1.
		float dif = (ms-last_time_up)/(1000*60);
		last_time_up=ms;

		if(Time.timeScale<Mathf.Epsilon &&!CarGarageUI.me)dif=0;//пауза
	

		last_send+=dif;
		last_save+=dif;


		// Time goes to one bucket only, with mission checked first; garageStreet and garageOnline
		// are parts of garage, and onlineRace is part of online.
		if(MissionBase.me){
			mission+=dif;
		}else if(CarGarageUI.me){
			garage+=dif;

			if(MenuEsc.editCarInSceneGarage){
				garageStreet+=dif;
			}

			if(!NetManager.isSingleMode){
				garageOnline+=dif;
			}
		}else if(NetManager.isOnlineClient){
			online+=dif;

			if(Net_BaseEvent.curUserInRaceInst){
				onlineRace+=dif;
			}
		}else {
			game+=dif;
		}


		if(last_send>=5f){//5 - минут
			Analytics.CustomEvent("Where2", new System.Collections.Generic.Dictionary<string, object>
			{ 
				{ "game", game}, {"race", race}, {"raceTime", raceTime}, {"Mission", mission}, { "online", online}, {"onlineRace", onlineRace}, {"garage", garage}, {"garageStreet", garageStreet}, {"garageOnline", garageOnline}
			});

			// Totals are zeroed after sending and then saved, so the stored values hold only
			// unsent minutes.
			game = race = raceTime = mission = online = garage = garageStreet = garageOnline = onlineRace = 0;
		
			last_send=0;
			Save();

		}else{

			if(last_save>1){//раз в минуту
				Save();
			}
		}
	}

	void Save(){
		last_save=0;		
		PlayerPrefs.SetFloat("ana_game", game);
		PlayerPrefs.SetFloat("ana_race", race);
		PlayerPrefs.SetFloat("ana_raceTime", raceTime);
		PlayerPrefs.SetFloat("ana_mission", mission);
		PlayerPrefs.SetFloat("ana_online", online);
		PlayerPrefs.SetFloat("ana_online_race", onlineRace);
		PlayerPrefs.SetFloat("ana_garage", garage);
		PlayerPrefs.SetFloat("ana_garageStreet", garageStreet);
		PlayerPrefs.SetFloat("ana_garageOnline", garageOnline);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Must run before the first Save, which writes the current fields and would otherwise replace
	/// the stored totals with zeros.
	/// </summary>
	internal void Awake(){
		game = PlayerPrefs.GetFloat ("ana_game", 0);
		race = PlayerPrefs.GetFloat ("ana_race", 0);
		raceTime = PlayerPrefs.GetFloat ("ana_raceTime", 0);
		mission = PlayerPrefs.GetFloat ("ana_mission", 0);
		online = PlayerPrefs.GetFloat ("ana_online", 0);
		onlineRace = PlayerPrefs.GetFloat ("ana_online_race", 0);
		garage = PlayerPrefs.GetFloat ("ana_garage", 0);
		garageStreet = PlayerPrefs.GetFloat ("ana_garageStreet", 0);
		garageOnline = PlayerPrefs.GetFloat ("ana_garageOnline", 0);
	}



}
