using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class MoveCube : MonoBehaviour
{
    public GameObject particles;

    /// <summary>
    /// Speed is captured at spawn, so changing speed mid-game affects only new cubes.
    /// </summary>
    private Vector3 cubeVector;
    private bool pastHitZone = false;
    void Start()
    {
        //this is the x,y,z rate of change in Vector3 format
        cubeVector = new Vector3(0, 0, GameScript.cubeSpeed);

    }

    void FixedUpdate()
    {
        //every frame, move the number specified in the vector
        transform.Translate(cubeVector * Time.deltaTime);

        //destroy the block if it doesn't get hit
        if (transform.position.z < -1f)
        {
            GameScript.score -= 25;
            Instantiate(particles, transform.position, transform.rotation);

            Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider triggerObject)
    {
        //detect if collides with the gloves punching part thingy
        if (triggerObject.gameObject.name == "Fist")
        {
            //assogn the hand to the right glove and the gloves other stuff to variables
            Transform fist = triggerObject.transform;
            List<InputDevice> controllers = new List<InputDevice>();

            //if trigered by left fist, check if we hit the correct side and vibrate
            if (fist.parent.parent.parent.gameObject.name == "Left Controller")
            {
                InputDevices.GetDevicesWithRole(InputDeviceRole.LeftHanded, controllers);

                // Red cubes belong to the left hand and blue to the right; the match is by
                // instance name, which includes the prefab name.
                if (gameObject.name.Contains("Red Cube"))
                {
                    GoodHit();
                }
                else
                {
                    BadHit();
                }
            }
            //if trigered by right fist, check if we hit the correct side and vibrate
            else
            {
                InputDevices.GetDevicesWithRole(InputDeviceRole.RightHanded, controllers);

                if (gameObject.name.Contains("Blue Cube"))
                {
                    GoodHit();
                }
                else
                {
                    BadHit();
                }
            }

            foreach (var controller in controllers)
            {
                GameObject.Find("GameController").GetComponent<GameScript>().VibrateController(controller);
            }
            
            //if it passed the hit zone, hit the punching bag
            if (transform.position.z <= 0.65 && !pastHitZone)
            {
                pastHitZone = true;

                //left punching bag has weird direction so it does -x and right punching bag does +x
                GameObject[] bagsToPunch = GameObject.FindGameObjectsWithTag("PunchingBagTag");
                Rigidbody rb;
                float strength = .25f;
                for (int i = 0; i < bagsToPunch.Length; i++)
                {
                    rb = bagsToPunch[i].GetComponent<Rigidbody>();
                    if (bagsToPunch[i].name == "Punching BagL")
                    {
                        rb.AddForce(-1 * strength, 0f, 0f, ForceMode.Impulse);
                    }
                    else if (bagsToPunch[i].name == "Punching BagR")
                    {
                        rb.AddForce(strength, 0f, 0f, ForceMode.Impulse);
                    }
                    else
                    {
                        rb.AddForce(0f, 0f, strength, ForceMode.Impulse);
                    }
                }
            }

            //create the particles at it's position
            Instantiate(particles, transform.position, transform.rotation);

            //destroy the cube on trigger
            Destroy(gameObject);
        }
    }

    private void GoodHit()
    {
        GameScript.score += 10;
    }

    /// <summary>
    /// Index 1 on the sound manager is the dud sound, matching the source PauseGame stops.
    /// </summary>
    private void BadHit()
    {
        //play dud sound
        GameObject.Find("Sound Manager").GetComponents<AudioSource>()[1].Play();

        GameScript.score -= 25;
    }
}
