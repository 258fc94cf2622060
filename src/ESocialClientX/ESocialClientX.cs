/*
 * Embedded COM interop declarations (TypeIdentifier) for an external client component: two enums
 * and four read-only interfaces that describe the results of sending and querying event batches. A
 * query result gives Count() items through the Eventos indexer. Each item gives its own Count()
 * occurrences through the Ocorrencias indexer, and each occurrence has a code and a description.
 * Every string property is marshalled as a BSTR. Each DispId value identifies a member in the COM
 * dispatch call, so these numbers must not change.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ESocialClientX
{
	/// <summary>
	/// The values are not sequential: producao is 1, pre-producao is 2 and homologacao is 3. These
	/// numbers are what the COM side receives, so the members cannot be renumbered.
	/// </summary>
	[Guid("F240254E-42B1-4ECA-BDC8-0BA04ECAA758")]
	[TypeIdentifier("197412dd-00c5-4a63-bd37-9abbb449ca27", "ESocialClientX.AmbienteKind")]
	public enum AmbienteKind
	{
		akProducao = 1,
		akHomologacao = 3,
		akPreProducaoReais = 2
	}

	[ComImport]
	[Guid("DF5A22AF-D0E5-4F40-B5E6-125F328AC0C3")]
	[TypeIdentifier]
	public interface IspdRetConsultarLote
	{
		[DispId(201)]
		string NumeroProtocolo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(201)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(203)]
		string Mensagem
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(203)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Number of items that the Eventos indexer below can reach.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(204)]
		int Count();

		/// <summary>
		/// IndexerName makes this indexer appear to COM as Eventos. aIndex is passed in, and the
		/// item comes back as an interface pointer.
		/// </summary>
		[IndexerName("Eventos")]
		[DispId(205)]
		spdRetConsultarLoteItem this[[In] int aIndex]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(207)]
		string Status
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(207)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	[ComImport]
	[Guid("DCDA5794-0134-4EF3-A4A5-866097B4D828")]
	[TypeIdentifier]
	public interface IspdRetConsultarLoteItem
	{
		[DispId(201)]
		string NumeroRecibo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(201)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(202)]
		string IdEvento
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(202)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(203)]
		string cStat
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(203)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Exposed to COM as Ocorrencias; Count() below gives how many occurrences the item holds.
		/// </summary>
		[IndexerName("Ocorrencias")]
		[DispId(205)]
		spdRetConsultarLoteOcorrencia this[[In] int aIndex]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(205)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(206)]
		int Count();

		[DispId(208)]
		string Status
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(208)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	[ComImport]
	[Guid("EA8792A4-50B5-40D3-A069-6853D32838DC")]
	[TypeIdentifier]
	public interface IspdRetConsultarLoteOcorrencia
	{
		[DispId(201)]
		string Codigo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(201)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(202)]
		string Descricao
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(202)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	[ComImport]
	[Guid("C2E05710-E071-43C6-A4C9-B746FFB4BE72")]
	[TypeIdentifier]
	public interface IspdRetEnviarLoteEventos
	{
		[DispId(201)]
		string IdLote
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(201)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(202)]
		string Mensagem
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(202)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	/// <summary>
	/// No explicit values are given, so vm22 is 0, vm23 is 1 and vm24 is 2.
	/// </summary>
	[Guid("36C85CFD-BBC1-4E4D-A164-53D43F5924FC")]
	[TypeIdentifier("197412dd-00c5-4a63-bd37-9abbb449ca27", "ESocialClientX.VersaoManualKind")]
	public enum VersaoManualKind
	{
		vm22,
		vm23,
		vm24
	}
}
