/*
 * Tracks three progress funnels: tuning, mission and completed level index. Each step is reported
 * once to Unity Analytics as a "Funnels" event. Progress is kept in PlayerPrefs and loaded in
 * OnEnable, which also sets the static instance that the static setters need; until then every
 * setter does nothing. A setter accepts a value only when it is exactly one past the stored value,
 * so repeated or skipped steps are dropped.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class Funnels : MonoBehaviour {
    public static Funnels me;
    public Steps lastTuningStep;
    public StepsMis lastStemMis;


	/// <summary>
	/// Stored as ints in PlayerPrefs and advanced by checking value minus one, so members must stay
	/// contiguous and in order; inserting or reordering them changes the meaning of saved progress.
	/// </summary>
	public	enum Steps{none, st1_enter_Game, st2_enter_CarsMenu, st3_buy_Car, st4_enter_Tuning, st5_Added_Vinil, st6_tuning_Save, st7_tuning_Save_More10Layers}

	public enum StepsMis{none, st1_enter_Game, st2_enter_Menu, st3_Play_Mis0, st4_Win_Mis0}



	public int last_level_complite_idx;


	void OnEnable(){
		me=this;


		lastTuningStep = (Steps)PlayerPrefs.GetInt("funnel_tuning", 0);
		lastStemMis = (StepsMis)PlayerPrefs.GetInt("funnel_mis_step", 0);


		last_level_complite_idx = PlayerPrefs.GetInt("funnel_level_complite_idx_v0", 0);

		CarSell.Load();

		// For a player already past st1_enter_Game, the stored step is no longer 0, so the order
		// check ignores this call.
		if(nHelp.isEmpty( CarSell.alreadyBuy  )){//новосвежий пользователь
			SetTuningNowIn(Steps.st1_enter_Game);
		}

		if(lastStemMis==StepsMis.none){//по фану
			SetMisStep(StepsMis.st1_enter_Game);
		}


	}
	internal static void SetMisStep(StepsMis val){
		if (!me)return;

		//st1_enter_Game=1
		int prev = ((int)val) - 1;
		if(prev<0)return;//val=none

		// Example: stored st2_enter_Menu (2) and val st3_Play_Mis0 (3) give prev 2, so it
		// advances; sending st3 again or jumping to st4 is ignored.
		if((int)me.lastStemMis==prev){//правильный порядок
			me.lastStemMis = (Funnels.StepsMis)val;

			Analytics.CustomEvent("Funnels", new Dictionary<string, object>
			{ 
				{ "mis_step", val.ToString() }
			});


			PlayerPrefs.SetInt("funnel_mis_step", (int)val);
			PlayerPrefs.Save();

			Debug.Log("Funnel_Mis_Step cur:"+me.lastStemMis);
		}

	}

	//вызывать из любой точки игры, игра сама узнает прошлый и нынешний уровень и правильно запишет в статистику
	internal static void SetTuningNowIn(Steps nowTuningIn){


		if (!me)return;

		//st1_enter_Game=1
		int prev = ((int)nowTuningIn) - 1;
		if(prev<0)return;//val=none


		if((int)me.lastTuningStep==prev){
			me.lastTuningStep = nowTuningIn;

			Analytics.CustomEvent("Funnels", new Dictionary<string, object>
			{ 
				{ "Tuning", nowTuningIn.ToString() }
			});



			PlayerPrefs.SetInt("funnel_tuning", (int)nowTuningIn);
			PlayerPrefs.Save();



			Debug.Log("Funnel_Tuning Old:"+me.lastTuningStep+" Cur:"+nowTuningIn);
		}


	}



	internal static void SetLevelCompliteIDx(int idx){

		if (!me)return;

		// The stored index starts at 0, so the first accepted index is 1; with 4 stored, 5 is
		// taken, while 7 is logged and dropped.
		if(me.last_level_complite_idx+1!=idx){
			Debug.Log("SetLevelCompliteIDx ingore, prevIDX: "+me.last_level_complite_idx+" cur "+idx);
			return;
		}
		me.last_level_complite_idx=idx;



		Analytics.CustomEvent("Funnels", new Dictionary<string, object>
		{ 
			{ "level_idx_v0", idx.ToString() }
		});

		PlayerPrefs.SetInt("funnel_level_complite_idx_v0", idx);
		PlayerPrefs.Save();

		Debug.Log("Funnel_LevelIDx:"+me.last_level_complite_idx);
	}




}
