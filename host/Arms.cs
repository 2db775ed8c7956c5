// The weapons' scene data of "Misc" beside Nuligine's human weapons: the car weapons' shells, the magnet bomb's
// body, the shots and weapon data managers, the player's gun models and the HUD's crosshair.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class Arms
{
	// Nuligine's car weapon shells: the homing rocket and the mine (prefabs in Resources "Weapones/").
	internal static void Car(Nuligine.Weapones w)
	{
		w.rockets = new[] { Resources.Load<GameObject>("Weapones/Roket") };
		w.mines = new[] { Resources.Load<GameObject>("Weapones/Mine") };
	}

	// The magnet bomb as thrown: a small body that sticks to what it hits.
	internal static void Bomb(GameObject bomb)
	{
		Kit.Add<Rigidbody>(bomb, b => b.mass = 1);
		Kit.Add<BoxCollider>(bomb, c => c.size = new Vector3(0.2f, 0.1f, 0.2f));
		Kit.Add<Bomb>(bomb);
	}

	// Shots (the bullets in flight, with their test particles) and WeaponeData (the guns' data, the camera's kick
	// and the crosshair's spread per shot).
	internal static void Lay(Nuligine.Weapones w)
	{
		Kit.Add<Shots>(Kit.Obj("Shots"), s => s.testParticles = Kit.Prefab("ShotParticles", g => Kit.Add<ParticleSystem>(g)));
		Kit.Add<WeaponeData>(Kit.Obj("WeaponeData"), d =>
		{
			d.infos = w.humanWeapones.ToArray();
			d.turn_when_shot_yaw = new Vector2(-1, 1);
			d.turn_when_shot_pitch = new Vector2(1, 2);
			d.mul_to_zero = d.mulSprey = 0.9f;
			d.addSpreyEveryShot = 1;
		});
	}

	// PlayerGlobalData's gun models: each gun's own prefab; the detonator is the bomb's.
	internal static void Models(PlayerGlobalData.Weapones m, Nuligine.Weapones w)
	{
		m.Gun = w.gun.gameObject; m.Usp = w.usp.gameObject; m.Deagle = w.deagle.gameObject;
		m.Uzi = w.uzi.gameObject; m.MP5 = w.mp5.gameObject; m.Bison = w.bison.gameObject;
		m.Ak47 = w.ak47.gameObject; m.M4A1 = w.m4a1.gameObject; m.Famas = w.famas.gameObject;
		m.Bomb = m.Detonator = w.bomb.gameObject;
	}

	// The crosshair on the HUD's screen image: four lines that spread apart with the shots, the pointer icons.
	internal static void Pointer(GameObject screen)
	{
		var pointer = Kit.UI(screen, "WeaponePointer");
		Kit.Add<WeaponePointer_UI>(pointer, p =>
		{
			p.moveRight = Kit.UI<RectTransform>(pointer, "Right");
			p.moveLeft = Kit.UI<RectTransform>(pointer, "Left");
			p.moveUp = Kit.UI<RectTransform>(pointer, "Up");
			p.moveDown = Kit.UI<RectTransform>(pointer, "Down");
			p.weaponePointer = Kit.UI<Image>(pointer, "Pointer");
			p.wepoinePointerLive = Kit.UI<Image>(pointer, "PointerLive");
		});
	}
}
