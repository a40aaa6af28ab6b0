/*
 * Wraps a four-argument operation that returns a StatusResult, holding either a plain operation or
 * one that reports percentage progress, and forwards Start to whichever is set. The
 * OperationWithStatusAndData classes, one for each count of zero to four arguments, extend the
 * matching status wrapper. Each passes its constructors to the base, adds a Data property, and
 * resets Data to its default whenever ClearLastResult runs.
 */
using System.Threading.Tasks;

using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.Tasking
{
	public class OperationWithStatus<Arg1Type, Arg2Type, Arg3Type, Arg4Type> : OperationWithStatusBase
	{
		/// <summary>
		/// Start checks m_operation first, so when both fields are set the plain operation wins.
		/// </summary>
		private Operation<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult> m_operation;
		private OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult, IProgressPercentage> m_progressOperation;

		public OperationWithStatus()
		{

		}

		/// <summary>
		/// Sets only the plain field; the progress field stays null.
		/// </summary>
		public OperationWithStatus(Operation<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult> operation)
			: base(operation)
		{
			this.m_operation = operation;
		}

		/// <summary>
		/// Sets only the progress field.
		/// </summary>
		public OperationWithStatus(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult, IProgressPercentage> operation)
			: base(operation)
		{
			this.m_progressOperation = operation;
		}

		/// <summary>
		/// Keeps the typed reference for Start and also hands the operation to the base class.
		/// Setting a progress operation drops any plain one set before it.
		/// </summary>
		public void SetOperation(Operation<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult> operation)
		{
			this.m_operation = operation;
			base.SetOperation(operation);
		}

		public void SetOperation(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult, IProgressPercentage> operation)
		{
			this.m_operation = null;
			this.m_progressOperation = operation;
			base.SetOperation(operation);
		}

		/// <summary>
		/// Null when neither operation has been set.
		/// </summary>
		public OperationBase<StatusResult> Operation
		{
			get { return this.m_operation ?? (OperationBase<StatusResult>) this.m_progressOperation; }
		}

		/// <summary>
		/// m_starting is set before delegating; with neither operation set, the call on the null
		/// progress field throws NullReferenceException.
		/// </summary>
		public Task<StatusResult> Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3, Arg4Type arg4)
		{
			this.m_starting = true;

			if (this.m_operation != null)
				return this.m_operation.Start(arg1, arg2, arg3, arg4);

			return this.m_progressOperation.Start(arg1, arg2, arg3, arg4);
		}
	}

	/// <summary>
	/// Constructors add nothing beyond passing the operation to the base.
	/// </summary>
	public class OperationWithStatusAndData<DataType> : OperationWithStatus
	{
		public OperationWithStatusAndData()
		{

		}

		public OperationWithStatusAndData(Operation<StatusResult> operation)
			: base(operation)
		{

		}

		public OperationWithStatusAndData(OperationWithProgress<StatusResult, IProgressPercentage> operation)
			: base(operation)
		{

		}

		/// <summary>
		/// Base state is cleared first, then Data is reset, so both are cleared together.
		/// </summary>
		public override void ClearLastResult()
		{
			base.ClearLastResult();
			this.Data = default(DataType);
		}

		public DataType Data { get; set; }
	}

	/// <summary>
	/// Same pattern as above, with one argument.
	/// </summary>
	public class OperationWithStatusAndData<Arg1Type, DataType> : OperationWithStatus<Arg1Type>
	{
		public OperationWithStatusAndData()
		{

		}

		public OperationWithStatusAndData(Operation<Arg1Type, StatusResult> operation)
			: base(operation)
		{

		}

		public OperationWithStatusAndData(OperationWithProgress<Arg1Type, StatusResult, IProgressPercentage> operation)
			: base(operation)
		{

		}

		public override void ClearLastResult()
		{
			base.ClearLastResult();
			this.Data = default(DataType);
		}

		public DataType Data { get; set; }
	}

	/// <summary>
	/// Same pattern, two arguments.
	/// </summary>
	public class OperationWithStatusAndData<Arg1Type, Arg2Type, DataType> : OperationWithStatus<Arg1Type, Arg2Type>
	{
		public OperationWithStatusAndData()
		{

		}

		public OperationWithStatusAndData(Operation<Arg1Type, Arg2Type, StatusResult> operation)
			: base(operation)
		{

		}

		public OperationWithStatusAndData(OperationWithProgress<Arg1Type, Arg2Type, StatusResult, IProgressPercentage> operation)
			: base(operation)
		{

		}

		public override void ClearLastResult()
		{
			base.ClearLastResult();
			this.Data = default(DataType);
		}

		public DataType Data { get; set; }
	}

	/// <summary>
	/// Same pattern, three arguments.
	/// </summary>
	public class OperationWithStatusAndData<Arg1Type, Arg2Type, Arg3Type, DataType> : OperationWithStatus<Arg1Type, Arg2Type, Arg3Type>
	{
		public OperationWithStatusAndData()
		{

		}

		public OperationWithStatusAndData(Operation<Arg1Type, Arg2Type, Arg3Type, StatusResult> operation)
			: base(operation)
		{

		}

		public OperationWithStatusAndData(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, StatusResult, IProgressPercentage> operation)
			: base(operation)
		{

		}

		public override void ClearLastResult()
		{
			base.ClearLastResult();
			this.Data = default(DataType);
		}

		public DataType Data { get; set; }
	}

	/// <summary>
	/// Same pattern, four arguments, built on the wrapper defined above.
	/// </summary>
	public class OperationWithStatusAndData<Arg1Type, Arg2Type, Arg3Type, Arg4Type, DataType> : OperationWithStatus<Arg1Type, Arg2Type, Arg3Type, Arg4Type>
	{
		public OperationWithStatusAndData()
		{

		}

		public OperationWithStatusAndData(Operation<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult> operation)
			: base(operation)
		{

		}

		public OperationWithStatusAndData(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, StatusResult, IProgressPercentage> operation)
			: base(operation)
		{

		}

		/// <summary>
		/// Data becomes null for reference types and zero-like for value types.
		/// </summary>
		public override void ClearLastResult()
		{
			base.ClearLastResult();
			this.Data = default(DataType);
		}

		public DataType Data { get; set; }
	}
}
