using UnityEngine;
using Gardador.Toolkit.Audio;
using Gardador.Toolkit.Utils;

[RequireComponent(typeof(Rigidbody))]
public class Ball : MonoBehaviour
{
    public Rigidbody rigidbody;
    public ParticleSystem hitParticles;

    // Start is called before the first frame update
    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Every collision plays a Ball sound and sends out between 5 and 14 particles, since the integer
    /// Random.Range excludes its upper bound.
    /// </summary>
    void OnCollisionEnter(Collision data)
    {
        AudioManager.Play(AudioCategories.Ball, transform.position);
        hitParticles.Emit(Random.Range(5, 15));
    }

}
