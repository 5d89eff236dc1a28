/*
 * Holds unit descriptors, returned as a List, which can be added one at a time or cleared all at
 * once.
 */
using System.Collections.Generic;

internal interface IRecordCollection
{
	List<IUnitDescriptor> GetUnits();

	void AddUnit(IUnitDescriptor unit);

	void ClearUnits();
}
