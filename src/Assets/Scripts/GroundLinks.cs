using UnityEngine;
using System;

/// <summary>
/// Связывает объекты из Грунта
/// </summary>
[ExecuteInEditMode]
public class GroundLinks : MonoBehaviour {
    /// <summary>
    /// Показывает, все возможные связи Грунтов, кроме того, на котором находится этот
    /// </summary>
    public Link[] links = new Link[0];

    public static GroundLinks _me;
    /// <summary>
    /// Falls back to FindObjectOfType when no instance is set or the stored one was destroyed.
    /// </summary>
    public static GroundLinks me
    {
        get
        {
            if (!_me)
            {
                _me = FindObjectOfType<GroundLinks>();
            }
            return _me;
        }
    }
    private void Awake()
    {
        _me = this;
    }

    /// <summary>
    /// Linear search that returns the first link with a matching name, or null if none matches.
    /// </summary>
    public UnityEngine.Object GetByName(string pfName)
    {
        foreach (var link in links)
        {
            if(link.name == pfName)
            {
                return link.file;
            }
        }
        return null;
    }

    [Serializable]
    public class Link
    {
        /// <summary>
        /// Имя для связи
        /// </summary>
        public string name;
        /// <summary>
        /// Главный объект, который будет перемещаться по сцене
        /// </summary>
        public UnityEngine.Object file;
        public string GUID;
    }
}
