/*
 * Embedded COM enum of environment kinds for the ReinfClientX component. Here homologacao is 6,
 * not the 3 used by ESocialClientX.
 */
using System;
using System.Runtime.InteropServices;

namespace ReinfClientX
{
	[Guid("F240254E-42B1-4235-BDC8-0BA0ACCAA758")]
	[TypeIdentifier("3630acdd-00c5-4a63-bd37-9a2fd253ca27", "ReinfClientX.AmbienteKind")]
	public enum AmbienteKind
	{
		akProducao = 1,
		akHomologacao = 6,
		akPreProducaoReais = 2
	}
}
