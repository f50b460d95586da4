/*
 * Pairs a particle system with a float range; IsWithin includes both bounds.
 */
using System;
using ParticlePlayground;

[Serializable]
public class SequenceRange
{
	public PlaygroundParticlesC particles;
	public float minRange;
	public float maxRange;
	
	public bool IsWithin(float f)
    {
        return f >= this.minRange && f <= this.maxRange;
    }
}
