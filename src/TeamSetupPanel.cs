/*
 * Edits one team's name and colour position through UI callbacks, writing straight into
 * TeamManager. On start it seeds the input field and slider from the stored team. A panel flagged
 * duplicate also registers players 0 and 1.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;
using UnityEngine.UI;
using Gardador.Toolkit.PlayerManagement;

public class TeamSetupPanel: MonoBehaviour
{
    public bool duplicate;
    public int team;
    public InputField teamNameInput;
    public Slider colorSlider;
    public Image teamColorPreview;
    void Start()
    {
        if (duplicate)
        {
            PlayerManager.Instance.AddPlayer(0);
            PlayerManager.Instance.AddPlayer(1);
        }

        // Paints the preview from the stored position before the slider is given that value.
        OnTeamColorChanged(TeamManager.Instance.teams[team].color);

        teamNameInput.text = TeamManager.Instance.teams[team].name;
        colorSlider.value = TeamManager.Instance.teams[team].color;
    }
    void Update()
    {

    }

    public void OnTeamNameChanged(string str)
    {
        TeamManager.Instance.teams[team].name = str;
    }

    public void OnTeamColorChanged(float f)
    {
        // The raw slider value is stored, while the preview shows the gradient colour at that
        // position.
        Color c = TeamManager.Instance.GetColor(f);
        TeamManager.Instance.teams[team].color = f;
        teamColorPreview.color = c;
    }
}
