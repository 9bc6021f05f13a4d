/*
 * Singleton holding the team records and one shared gradient. Each team stores a position along
 * that gradient rather than a colour, and GetTeamColor turns it into a Color by evaluating the
 * gradient.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;
using System.Collections.Generic;

public class TeamManager : Singleton<TeamManager>
{
    public Team[] teams;
    public Gradient colorGradient;
    [System.Serializable]
    public class Team
    {
        public string name;
        public float color;
        /// <summary>
        /// Player ids on this team; adding an id that is already present changes nothing.
        /// </summary>
        public HashSet<int> players = new HashSet<int>();
    }

    public Color GetColor(float f)
    {
        return colorGradient.Evaluate(f);
    }

    public Color GetTeamColor(int id)
    {
        return GetColor(teams[id].color);
    }
}
