// The player's home garage in the city (scene data): the door's animator and its clips' events, the door's zone
// (the door and the garage behind it), the sphere before it where the user's step opens the car menu for this garage, the place where the chosen or delivered car appears and the box checked
// for cars left inside when the door shuts.
using UnityEngine;

static class Garages
{
	internal static GarageDoor Lay(Vector3 at)
	{
		var go = Kit.Obj("Garage");
		go.transform.position = at;
		Kit.Add<BoxCollider>(go, b =>
		{
			b.isTrigger = true;
			b.size = new Vector3(6, 3, 11);
			Kit.Set(b, "center", new Vector3(0, 1.5f, 4.5f));	// the door and the garage behind it (a metre past its sides): the user inside keeps it open
		});
		return Kit.Add<GarageDoor>(go, d =>
		{
			d.door = Kit.Child(go, "Door").transform;
			d.doorAnimator = Kit.Add<Animator>(go);
			// the door's clips and their events: opening (its sound, then fully open), closing (its sound, then shut: cars left inside go)
			foreach (var (state, time, method) in new[] { ("open=1", 0f, "DoorStartOpen"), ("open=1", 1f, "DoorFullOppened"), ("close=1", 0f, "DoorStartClose"), ("close=1", 1f, "DoorFullClosed") })
			{
				var e = go.AddComponent<ClipEvent>();
				e.state = new[] { state };
				e.time = time;
				e.method = method;
			}
			d.openSound = Kit.Add<AudioSource>(go, a => a.clip = AudioClip.Create("DoorOpen", 44100, 1, 44100, false));
			d.closeSound = go.AddComponent<AudioSource>();
			d.closeSound.clip = AudioClip.Create("DoorClose", 44100, 1, 44100, false);
			d.spawnCarPos = Kit.Child(go, "SpawnCar").transform;
			d.spawnCarPos.localPosition = new Vector3(0, 0, 6);
			d.removeWhoInsideBox = Kit.Child(go, "Inside").transform;
			d.removeWhoInsideBox.localPosition = new Vector3(0, 1, 6);
			d.removeWhoInsideBox.localScale = new Vector3(4, 2, 7);
			var sphere = Kit.Child(go, "Sphere");
			sphere.transform.localPosition = new Vector3(0, 0, -6);
			Kit.Add<BoxCollider>(sphere, b =>
			{
				b.isTrigger = true;
				b.size = new Vector3(4, 3, 2);
			});
			d.sphere = Kit.Add<GarageDoorSphere>(sphere, s =>
			{
				s.door = d;
				s.viewObj = Kit.Child(sphere, "View");
			});
		});
	}
}
