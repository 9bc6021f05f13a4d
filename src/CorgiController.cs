using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Corgi = Golem;
using Gardador.Toolkit.Audio;
using Gardador.Toolkit.Utils;

public class CorgiController : MonoBehaviour
{
    public enum ControllerType { AI, Human }
    public int teamID;
    public int controllerID = -1;

    public ControllerType controlType;
    public float turnSpeed = 50f;
    public Vector3 preferredDirection;
    Vector3 combinedDirection;

    float offensive = 0.5f, smartass;

    // Animation components...
    // We aren't using any real kind of physics here, just a simple rigidbody with lerped positions and transforms
    Corgi.GolemAnimator animator;
    Corgi.GolemAnimation idle, run;
    Corgi.GolemPart hip, spine;
    public Transform root;

    public Renderer markerDiamond;
    Material markerMaterial;

    public Material[] materials;
    public Renderer renderer;
    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Corgi.GolemAnimator>();
        idle = animator.GetAnimation("Standup");
        run = animator.GetAnimation("Sprint");

        idle.weight = 1f;
        run.weight = 0f;

        hip = root.GetComponent<Corgi.GolemPart>();

        spine = animator.GetPart("Spine");

        // Now, instead of using a MaterialPropertyBlock, we cache a new material for each corgi (which may help for batching)
        Material mat = new Material(materials[Random.Range(0, materials.Length)]);
        // A new material per corgi lets each one carry its own team colour without changing the
        // shared source material.
        mat.SetColor("_TeamColor", Gardador.Toolkit.Utils.Singleton<TeamManager>.Instance.GetColor(Gardador.Toolkit.Utils.Singleton<TeamManager>.Instance.teams[teamID].color));
        renderer.material = mat;

        // And do the same thing for the selection diamond
        markerMaterial = markerDiamond.material;
        markerDiamond.material = markerMaterial;

        // Unparent and overwatch the diamond, rather than assigning it as a child
        markerDiamond.transform.parent = null;

        offensive = Random.value;
        smartass = Random.value * Random.value;

        StartCoroutine(UpdateAI());
        StartCoroutine(Bark());
    }

    // Update is called once per frame
    void Update()
    {
        // Update input
        UpdateInput();

        // Set preferred direction as the combined direciton
        combinedDirection = preferredDirection;

        // Dampen the motion with the animator controls
        float controls = Mathf.Clamp01(combinedDirection.magnitude);

        idle.weight = 1f - controls;
        run.weight = controls;

        // Update the animation space
        if (combinedDirection.sqrMagnitude > 0f)
            run.SetSpace(Quaternion.LookRotation(combinedDirection, Vector3.up));

        // Move the diamond above the corgi
        markerDiamond.transform.position = spine.transform.position + new Vector3(0f, 1f, 0f);
        markerDiamond.transform.rotation = Quaternion.identity;
    }

    // I actually included a sound effect for each corgi, since our gameplay has corgis "barking"
    IEnumerator Bark()
    {
        for(; ;)
        {
            // Roughly a 1% chance per frame; after a bark the coroutine waits for the clip length
            // plus up to one second, in real time.
            if (Random.value < 0.01f)
            {
                yield return new WaitForSecondsRealtime(AudioManager.Play(AudioCategories.Dog, hip.transform.position).length + Random.value);
            }

            yield return null;
        }
    }

    // In FixedUpdate we don't really update the transforms, only the rigidbodies (the updates come afterwards)
    void FixedUpdate()
    {
        Vector3 t_forward = root.forward;
        t_forward.y = 0f;

        // Torque around y is scaled by the dot of the flat facing and the desired direction, so it
        // goes to zero when those are perpendicular.
        hip.rigidbody.AddTorque(new Vector3(0f, Vector3.Dot(t_forward, preferredDirection), 0f) * Time.fixedDeltaTime * -turnSpeed, ForceMode.Impulse);
    }

    public void Reset()
    {
        // Reset positions!
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();

        for (int i = 0; i < bodies.Length; i++)
        {
            bodies[i].velocity = Vector3.zero;
            bodies[i].angularVelocity = Vector3.zero;
        }
    }
    
    void UpdateInput()
    {
        // If the phase isn't "playing", cancel all inputs - otherwise, handle them the human or AI way
        if(!Match.Instance.isPlaying)
        {
            preferredDirection = Vector3.zero;

            // While not playing, a corgi that holds a controller keeps its marker visible so
            // players can see which one is theirs; red means controller 0, blue controller 1.
            if (controllerID > -1)
            {
                markerDiamond.enabled = true;
                markerMaterial.color = (controllerID == 0) ? Color.red : Color.blue;
            }
            else
            {
                markerDiamond.enabled = false;
            }
        }
        else
        {
            switch (controlType)
            {
                case ControllerType.Human:
                    markerDiamond.enabled = true;
                    if (controllerID > -1)
                    {
                        markerMaterial.color = (controllerID == 0) ? Color.red : Color.blue;
                        // Determine direction based on input
                        if (KeyboardInput.GetKey(controllerID, KeyboardMap.Left))
                        {
                            // When both keys of a pair are held, the first one wins.
                            preferredDirection.x = -1f;
                        }
                        else if (KeyboardInput.GetKey(controllerID, KeyboardMap.Right))
                        {
                            preferredDirection.x = 1f;
                        }
                        else
                        {
                            preferredDirection.x = 0f;
                        }

                        if (KeyboardInput.GetKey(controllerID, KeyboardMap.Forward))
                        {
                            preferredDirection.z = 1f;
                        }
                        else if (KeyboardInput.GetKey(controllerID, KeyboardMap.Back))
                        {
                            preferredDirection.z = -1f;
                        }
                        else
                        {
                            preferredDirection.z = 0f;
                        }
                    }
                    else
                    {
                        preferredDirection = Vector3.zero;
                    }
                    // Transform the vector, since direction is relative to the camera
                    preferredDirection = CameraController.Instance.TransformVector(preferredDirection);

                    // Keeps diagonal input at unit length so it is no faster than straight
                    // movement.
                    if (preferredDirection.sqrMagnitude > 1f)
                        preferredDirection.Normalize();

                    break;

                case ControllerType.AI:
                    markerDiamond.enabled = false;

                    Rigidbody ball = Match.Instance.ball.rigidbody;

                    Vector3 target = SolveTarget();

                    Goal g = Match.Instance.goals[(teamID == 0) ? 1 : 0];

                    Vector3 off = Match.Instance.ball.transform.position - g.transform.position;
                    off.y = 0f;

                    // The side sign comes from the corgi's x position, so corgis on opposite sides
                    // of the pitch get offsets on opposite sides of the ball-to-goal line.
                    Vector3 perp = Vector3.Cross(Vector3.up * Mathf.Sign(transform.position.x), off.normalized);

                    // smartass in 0..1 blends from the tactical target toward a point halfway
                    // between the ball and the opponents' goal, pushed sideways by a random 0.5 to
                    // 2.3 chosen again each frame.
                    target = Vector3.Lerp(target, Vector3.Lerp(g.transform.position, Match.Instance.ball.transform.position, 0.5f) + perp * Random.Range(0.5f, 2.3f), smartass);

                    Vector3 dir = target - root.transform.position;
                    dir.y = 0f;

                    preferredDirection = dir;

                    if (preferredDirection.sqrMagnitude > 1f)
                        preferredDirection.Normalize();
                    break;
            }
        }
    }

    //We also handle AI control from this script, including behavior, with randomizable "smarts" and "offensiveness" parameters
    IEnumerator UpdateAI()
    {
        // Each frame there is a 25% chance of new targets; values move toward them at 1 per
        // second, so a full swing from 0 to 1 takes about a second.
        float t_offensive = offensive;
        float t_smart = smartass;

        while (true)
        {
            if (Random.value < 0.25f)
            {
                t_offensive = Random.value;
                // The product of two uniform values leans toward low values; its mean is 0.25.
                t_smart = Random.value * Random.value;
            }

            offensive = Mathf.MoveTowards(offensive, t_offensive, Time.deltaTime);
            smartass = Mathf.MoveTowards(smartass, t_smart, Time.deltaTime);

            yield return null;
        }
    }
    //////////////////////
    //FOOTBALL AI...
    //////////////////////

    Vector3 attackDirection
    {
        get
        {
            // Team 0 attacks toward +z and team 1 toward -z.
            return new Vector3(0f, 0f, (teamID == 0) ? 1 : -1);
        }
    }
    
    float distanceToOwnGoal
    {
        get
        {
            return Mathf.Abs(hip.transform.position.z - Match.Instance.goals[teamID].transform.position.z);
        }
    }

    float ballDistanceToOwnGoal
    {
        get
        {
            return Mathf.Abs(Match.Instance.ball.transform.position.z - Match.Instance.goals[teamID].transform.position.z);
        }
    }

    float ballDistanceToTargetGoal
    {
        get
        {
            return Mathf.Abs(Match.Instance.ball.transform.position.z - Match.Instance.goals[(teamID == 0) ? 1 : 0].transform.position.z);
        }
    }

    float PlayDirection()
    {
        // A ball at rest gives a zero normalized velocity, so the result is 0 and counts as good
        // play.
        return Vector3.Dot(attackDirection, Match.Instance.ball.rigidbody.velocity.normalized);
    }

    Vector3 SolveTarget()
    {
        Vector3 target = Match.Instance.ball.transform.position;

        // Determine play succeeding or not

        if (PlayDirection() < 0f || ballDistanceToOwnGoal < ballDistanceToTargetGoal)
        {
            // Bad play, defend da goal
            if (distanceToOwnGoal > ballDistanceToOwnGoal)
            {
                // MOVE TO YO GOAL AND
                target = Match.Instance.goals[teamID].transform.position;
            }
            else
            {
                // ATTACK YO BALL
                target = Match.Instance.ball.transform.position + Match.Instance.ball.rigidbody.velocity;
            }
        }
        else
        {
            // Good play

            if (distanceToOwnGoal > ballDistanceToOwnGoal)
            {
                //GO TO DA BALL ON THE WAY TO THE TARGET
                target = Match.Instance.ball.transform.position + (Match.Instance.ball.transform.position - Match.Instance.goals[(teamID == 0) ? 1 : 0].transform.position).normalized * Match.Instance.ball.rigidbody.velocity.magnitude;
            }
            else
            {
                // GET THE BALL!
                target = Match.Instance.ball.transform.position + Match.Instance.ball.rigidbody.velocity;
            }
        }

        // Targets lie flat on the ground so the steering direction has no vertical part.
        target.y = 0f;

        return target;
    }
}
