/*
 * Parses one spectrum index descriptor from a VersatileDataPack in the layout
 * VdxSpectrumIndexDescriptorWriter writes: begin marker, uint scan serial number, float lowest and
 * highest m/z, end marker. A wrong token kind or type throws VersatileDataPackDataException.
 */
using System;

namespace Zenronex.Abf.V2
{
	public class VdxSpectrumIndexDescriptorReader : VdxSpectrumIndexDescriptor
	{
		protected VersatileDataFileReader fileReader;
		protected VersatileDataPack versatileDataPackReader;

		public VdxSpectrumIndexDescriptorReader(VersatileDataFileReader fileReader, VersatileDataPack versatileDataPackReader = null)
		{
			this.fileReader = fileReader;

			if (versatileDataPackReader == null)
			{
				versatileDataPackReader = new VersatileDataPack(this.fileReader);
			}
			this.versatileDataPackReader = versatileDataPackReader;
		}

		public void ReadIndexDescriptor(bool hasAlreadyReadBeginOfDescriptor = false)
		{
			const VersatileDataPack.SpecialSymbols beginOfDescriptor = VersatileDataPack.SpecialSymbols.BeginOfSpectrumIndexDescriptor;
			const VersatileDataPack.SpecialSymbols endOfDescriptor = VersatileDataPack.SpecialSymbols.EndOfSpectrumIndexDescriptor;

			bool isSpecialSymbol;
			VersatileDataPack.SpecialSymbols specialSymbol;
			Type type;
			object value;

			// With hasAlreadyReadBeginOfDescriptor, the caller has consumed the begin marker, so
			// reading starts at the serial number.
			State state = (hasAlreadyReadBeginOfDescriptor ? State.DescriminateScanSerialNumber : State.DescriminateBeginOfDescriptor);
			while ((type = versatileDataPackReader.UnpackData(out value)) != null)
			{
				if (type == typeof(VersatileDataPack.SpecialSymbols))
				{
					isSpecialSymbol = true;
					specialSymbol = (VersatileDataPack.SpecialSymbols)value;
				}
				else
				{
					isSpecialSymbol = false;
					specialSymbol = VersatileDataPack.SpecialSymbols.None;
				}

				switch (state)
				{
					case State.DescriminateBeginOfDescriptor:
						{
							if (isSpecialSymbol == false || specialSymbol != beginOfDescriptor)
							{
								throw new VersatileDataPackDataException("Data sequence is ussupported as spectrum index descriptor.");
							}
						}
						break;

					case State.DescriminateScanSerialNumber:
						{
							if (type != typeof(uint))
							{
								throw new VersatileDataPackDataException("Data sequence is ussupported as spectrum index descriptor.");
							}

							_scanSerialNumber = (uint)value;
						}
						break;

					case State.DescriminateMzRangeBegin:
						{
							if (type != typeof(float))
							{
								throw new VersatileDataPackDataException("Data sequence is ussupported as spectrum index descriptor.");
							}

							// The range starts as the single lower value, and the next token
							// extends it through Update.
							_mzRange = new ValueRange<double>((float)value);
						}
						break;

					case State.DescriminateMzRangeEnd:
						{
							if (type != typeof(float))
							{
								throw new VersatileDataPackDataException("Data sequence is ussupported as spectrum index descriptor.");
							}

							_mzRange.Update((float)value);
						}
						break;

					case State.DescriminateEndOfDescriptor:
						{
							if (isSpecialSymbol == false || specialSymbol != endOfDescriptor)
							{
								throw new VersatileDataPackDataException("Data sequence is ussupported as spectrum index descriptor.");
							}
						}
						// Returns after the end marker. If UnpackData returns null first, the loop
						// ends without an exception and the fields hold whatever was read.
						return;
				}

				// Every non-returning state advances by one, so the State members must stay in
				// stream order.
				state++;
			}
		}

		private enum State
		{
			DescriminateBeginOfDescriptor = 0,
			DescriminateScanSerialNumber,
			DescriminateMzRangeBegin,
			DescriminateMzRangeEnd,
			DescriminateEndOfDescriptor,
		}
	}
}
