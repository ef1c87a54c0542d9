/*
 * Extension methods that toggle a ParticleSystem's emission and read or write its constant-max
 * emission rate.
 */
using UnityEngine;

public static class ParticleSystemExtension
{
	public static void EnableEmission(this ParticleSystem particleSystem, bool enabled)
	{
		var emissionModule = particleSystem.emission;
		emissionModule.enabled = enabled;
	}

	public static float GetEmissionRate(this ParticleSystem particleSystem)
	{
		return particleSystem.emission.rateOverTime.constantMax;
	}

	public static void SetEmissionRate(this ParticleSystem particleSystem, float emissionRate)
	{
		var emissionModule = particleSystem.emission;
		// rateOverTime returns a struct copy, so it must be assigned back to take effect.
		var rate = emissionModule.rateOverTime;
		rate.constantMax = emissionRate;
		emissionModule.rateOverTime = rate;
	}
}
