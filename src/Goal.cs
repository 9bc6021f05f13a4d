/*
 * Colors each goal by its team and, while the match is playing, reports a score once the ball's
 * centre enters the goal's box.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;

public class Goal : MonoBehaviour
{
    BoxCollider goalTrigger;
    public int teamID;

    public Renderer renderer;
    Material mat;

    // Start is called before the first frame update
    void Start()
    {
        goalTrigger = GetComponent<BoxCollider>();
        mat = new Material(renderer.material);
        mat.SetColor("_Color", Gardador.Toolkit.Utils.Singleton<TeamManager>.Instance.GetTeamColor(teamID));
        renderer.material = mat;
    }

    // Update is called once per frame
    void Update()
    {
        if (Match.Exists && Match.Instance.isPlaying)
        {
            if (goalTrigger.bounds.Contains(Match.Instance.ball.transform.position))
            {
                // A ball in team 0's goal scores for team 1, and the other way around.
                Match.Instance.OnScored((teamID == 0) ? 1 : 0);
            }
        }
    }
}
