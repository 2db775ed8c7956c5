/*
 * Holds settings as a tree of groups (Values), where each group owns leaf settings (Value) and
 * child groups, and it persists the tree to XML. A leaf or group joins its parent when its parent
 * property is assigned. Save writes each leaf as a named entry and then recurses into a child
 * element named by the child's GetName. Load walks the same shape in the same order and logs a
 * failing leaf instead of stopping. ToDef resets the whole tree and saves once from the top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class Values
{
    public Values() { }
    internal List<Values> childs = new List<Values>();
    internal List<Value> values = new List<Value>();

    private Values _parent;
    /// <summary>
    /// The child joins the new parent's childs list only when the parent actually changes, so
    /// assigning the same parent again adds no duplicate entry.
    /// </summary>
    internal Values parent
    {
        set
        {
            if (_parent != value)
            {
                _parent = value;
                _parent.childs.Add(this);
            }
        }
        get {
            return _parent;
        }
    }

    internal virtual string GetName()
    {
        return this.GetType().Name;
    }

    internal virtual void Save(System.Xml.XmlElement xml)
    {
        for (int i = 0; i < values.Count; i++)
            values[i].Save(xml);

        for (int i = 0; i < childs.Count; i++)
            childs[i].Save(nHelp.Add(xml, childs[i].GetName()));
    }
    internal virtual void Load(System.Xml.XmlElement xml)
    {
        for (int i = 0; i < values.Count; i++)
        {
            try
            {
                // Each leaf is loaded inside its own try block, so one malformed entry is logged
                // and the remaining leaves and children still load.
                values[i].Load(xml);
            }
            catch(Exception exc)
            {
                Debug.LogError(exc);
            }
        }

        for (int i = 0; i < childs.Count; i++)
            childs[i].Load(nHelp.Get(xml, childs[i].GetName()));
    }

	/// <summary>
	/// Searches depth-first, checking this group's own leaves before its children. It returns the
	/// first leaf whose GetName equals the button name, or null if nothing in the subtree matches.
	/// </summary>
	internal virtual Value FindValue(MenuButton it)
	{
		for (int i = 0; i < values.Count; i++)
			if (values[i].GetName() == it.name)
				return values[i];

		for (int i = 0; i < childs.Count; i++)
        {
            Value value = childs[i].FindValue(it);
            if (value != null)
                return value;
        }

		return null;
	}

	internal virtual void ToDef(bool isNeedSave = true)
	{
		for (int i = 0; i < values.Count; i++)
			values[i].ToDef();

		// Children get false so that only the outermost ToDef call triggers a single
		// SettingsValues save.
		for (int i = 0; i < childs.Count; i++)
			childs[i].ToDef(false);

        if (isNeedSave)
            SettingsValues.me.Save();
    }

    public class Value
    {
        public Value() { }

        protected string strValue = "strValue";

        private Values _parent;
        internal Values parent
        {
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    // Unlike the group's setter, a null parent is accepted here and simply
                    // detaches the leaf without registering it anywhere.
                    if (_parent != null)
                        _parent.values.Add(this);
                }
            }
            get
            {
                return _parent;
            }
        }

        internal virtual string GetName()
        {
            return this.GetType().Name;
        }

        internal virtual string GetValue()
        {
            return strValue;
        }

        internal virtual void SetValue(string val)
        {
            strValue = val;
        }

        internal virtual void Save(System.Xml.XmlElement to)
        {
            nHelp.SetString(to, GetName(), GetValue());
        }

        internal virtual void Load(System.Xml.XmlElement of)
        {
            // The current value is passed as the fallback, so if the entry is missing the leaf
            // keeps what it already holds.
            SetValue(nHelp.GetString(of, GetName(), GetValue()));
        }

		internal virtual void Init(MenuButton it)
		{
		}

		internal virtual void ToDef()
		{
		}
    }
}
