/*
 * When autoUp is off, steps physics by hand at the fixed timestep and updates controls after each
 * step.
 */
using UnityEngine;

public class mPhysics : MonoBehaviour
{
    public bool autoUp;
    public int maxIterPerFrame = 3;

    float timer = 0;

    void Update2()
    {
        Physics.autoSimulation = autoUp;

        if (Physics.autoSimulation)
        {
            return;
        }

        timer += Time.deltaTime;

        int iterCount = 0;
        // At most maxIterPerFrame steps run, but surplus time is still drained. For example, 0.1 s
        // with a 0.02 s step runs 3 of 5 steps.
        while (timer >= Time.fixedDeltaTime)
        {
            timer -= Time.fixedDeltaTime;

            if (iterCount < maxIterPerFrame) { Physics.Simulate(Time.fixedDeltaTime); Nuligine.me.FixedUpForControls(false); }

            iterCount++;
        }
    }
}
