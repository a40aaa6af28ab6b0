/*
 * Adapts one IProgress type to another: each Report runs the converter on the caller's thread and
 * forwards the result to the destination reporter.
 */
using System;

namespace SELLELIN.Tools.ProgressNamespace
{
public class ProgressPipeline<ProgressStartType, ProgressDestType> : IProgress<ProgressStartType>
{
	private IProgress<ProgressDestType> m_destProgress;
	private Func<ProgressStartType, ProgressDestType> m_converter;
		
	public ProgressPipeline(IProgress<ProgressDestType> progress, Func<ProgressStartType,ProgressDestType> converter)
	{
		m_destProgress = progress;
		m_converter = converter;
	}

	public void Report(ProgressStartType value)
	{
		m_destProgress.Report(m_converter(value));
	}
}
}
