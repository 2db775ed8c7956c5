/*
 * A box that reacts to the first contact from a rigidbody with an input control: during a race, if
 * that is the player or a racing AI driving a car, it adds ammunition to the car's matching
 * weapon. It then plays its particles except on the server and returns itself to the object cache.
 */
using UnityEngine;

public class BonusBox : MonoBehaviour
{
	public Bonus.BonusType type = Bonus.BonusType.BonusAzot;

	public ParticleSystem Particle;

	internal CachObj.Item cachItem;

	private void OnCollisionEnter(Collision coll)
	{
		this.NewCollision(coll);
	}

	private void NewCollision(Collision coll)
	{
		for (int i = 0; i < coll.contacts.Length; i++)
		{
			ContactPoint item = coll.contacts[i];
			if (!(item.otherCollider.attachedRigidbody != null))
			{
				continue;
			}
			InputControl inputControl = hPhysics.TryGetHandleInput(item.otherCollider, -1f);
			if (!inputControl)
			{
				continue;
			}
			if (Race.cur)
			{
				if (!inputControl.isUser() && !inputControl.ai.isAiRacing())
				{
					continue;
				}
				CarControl carControl = inputControl.currentOrParent.ToCar();
				if (carControl)
				{
					this.AddWeapone(carControl);
				}
			}
			if (this.Particle != null && !NetManager.isServer)
			{
				CachParticles.me.PlayAll(base.transform, this.Particle.gameObject);
			}
			// On its first use the box registers with the cache, using the prefab for its type;
			// after that it returns through the stored item.
			if (this.cachItem == null)
			{
				BonusBox bonusBox = RaceSettings.me.bonuses.ByType(this.type);
				this.cachItem = CachObj.me.ReturnToCach(base.gameObject, bonusBox.gameObject);
				return;
			}
			this.cachItem.ReturnToCach();
			return;
		}
	}

	private void AddWeapone(CarControl car)
	{
		for (int i = 0; i < car.weapones.Count; i++)
		{
			Weapone item = car.weapones[i];
			if (item.isType(this.type))
			{
				// Bullets add 15 rounds; any other type adds 1.
				item.totalBulletsCount += (this.type == Bonus.BonusType.BonusBullet ? 15 : 1);
				return;
			}
		}
	}
}
