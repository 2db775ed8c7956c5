/*
 * Switches materials between per-quality shader variants at runtime. Each ShaderItem groups one hi
 * shader with optional lower variants. The static AddMat finds the item whose hi shader matches a
 * material, then either retargets that material in place or hands out a cached retargeted copy.
 * The on-screen buttons call SetType, which stores the level in the static curType and makes every
 * item reapply its current shader.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatLods : MonoBehaviour
{
	public static MatLods me;
	public enum Type { Hi, Med, Low, ExtraLow, NULL }
	public static Type curType;
	public float guiY = 150;
	public ShaderItem[] items;

	[System.Serializable]
	public class ShaderItem
	{
		public Shader hi, med, low, extraLow;
		List<MatWithCopy> matsWithCopy = new List<MatWithCopy>();
		List<Material> mats = new List<Material>();

		struct MatWithCopy
		{
			internal Material baseMat, copyedMat;
		}

		/// <summary>
		/// A missing variant falls back to the next higher one. For example, ExtraLow with only hi
		/// and med assigned returns med, and NULL yields no shader at all.
		/// </summary>
		public Shader GetByType()
		{
			if (curType == Type.Hi) return hi;

			if (curType == Type.Med) {
				if (!med) {
					return hi;
				}
				return med;
			}

			if (curType == Type.Low) {

				if (!low) {
					if (!med) {
						return hi;
					} 
					else 
					{
						return med;
					}
				}
				return low;
			}

			if (curType == Type.ExtraLow) 
			{
				if (!extraLow) {
					if (!low) {
						if (!med) {
							return hi;
						} 
						else
						{
							return med;
						}
					}
					return low;
				}
				return extraLow;
			}

			if (curType == Type.NULL) 
			{
				return null;
			}

			throw new System.Exception ("We cannot be here, MatLods.type: " + curType);
		}

		/// <summary>
		/// Copy mode keeps one copy per base material and returns it. In-place mode registers the
		/// material once and always returns null. Entries whose material was destroyed are dropped
		/// during the scan.
		/// </summary>
		internal Material AddMat(Material mat, bool needCopyMat)
		{
			if (needCopyMat) 
			{
				Material copyedMat = null;

				for (int i=0; i<matsWithCopy.Count; i++) 
				{
					MatWithCopy b = matsWithCopy [i];
					if (!b.baseMat) 
					{
						matsWithCopy.RemoveAt (i);
						// Stepping back keeps the index on the element that shifted into the
						// removed slot.
						i--;
						continue;
					}

					if (b.baseMat == mat) {
						return b.copyedMat;
					}

				}

				copyedMat = new Material (mat);
				copyedMat.name += "_copyed_t" + nTime.Ms;
				copyedMat.shader = GetByType ();
				matsWithCopy.Add (new MatWithCopy () { baseMat = mat, copyedMat = copyedMat });

				return copyedMat;
			}

			for (int i=0; i<mats.Count; i++) 
			{
				Material b = mats [i];
				if (!b) {
					mats.RemoveAt (i);
					i--;
					continue;
				}

				if (b == mat) {
					return null;
				}

			}

			mats.Add (mat);
			mat.shader = GetByType ();

			return null;
		}

		internal void UpAllMats()
		{
			// In the editor, only copies are retargeted and in-place materials keep their shader.
			// In a player, only the in-place list is updated.
			if (Application.isEditor) 
			{
				Shader s = GetByType();
				for (int i=0; i<matsWithCopy.Count; i++) 
				{
					MatWithCopy b = matsWithCopy [i];
					
					if (!b.baseMat) {
						matsWithCopy.RemoveAt (i);
						i--;
						continue;
					}
					b.copyedMat.shader = s;
				}
				return;
			}

			Shader curShader = GetByType();
			
			for (int i=0; i<mats.Count; i++) 
			{
				Material b = mats [i];
				if (!b) {
					mats.RemoveAt (i);
					i--;
					continue;
				}
				b.shader = curShader;
			}
		}
	}

	void OnEnable()
	{
		me = this;
	}

	void OnGUI()
	{
		Rect r = new Rect (200, guiY, 150, 50);
		Draw (Type.Hi, ref r);
		Draw (Type.Med, ref r);
		Draw (Type.Low, ref r);
		Draw (Type.ExtraLow, ref r);
		Draw (Type.NULL, ref r);
	}

	void Draw(Type t, ref Rect r)
	{
		GUI.enabled = (curType != t);
		if (GUI.Button (r, t + "")) 
		{
			SetType (t);
		}
		GUI.enabled = true;

		// Buttons are 150 wide and advance 180 units, which leaves a 30-unit gap between them.
		r.x += r.width * 1.2f;
	}

	void SetType(Type setT)
	{
		if (curType == setT) 
		{
			return;
		}
		curType = setT;
		Debug.Log ("SetCurMatLodsType: " + curType);

		if (!me) 
		{
			return;
		}

		for (int i=0; i<me.items.Length; i++) 
		{
			ShaderItem c = me.items [i];
			c.UpAllMats ();
		}
	}

	public static Material AddMat(Material baseMat, bool needCopyMat)
	{
		if (!me) 
		{
			return null;
		}

		Shader hiShader = baseMat.shader;

		if (!hiShader) 
		{
			return null;
		}

		for (int i=0; i<me.items.Length; i++) 
		{
			ShaderItem si = me.items [i];
			if (si.hi == hiShader) 
			{
				return si.AddMat (baseMat, needCopyMat);
			}
		}
		return null;
	}

	public static Shader FindOptShader(Shader hiShader)
	{
		if (!me) {
			return null;
		}

		for (int i=0; i<me.items.Length; i++) 
		{
			ShaderItem si = me.items [i];
			if (si.hi == hiShader) 
			{
				return si.GetByType ();
			}
		}
		return null;
	}
}
