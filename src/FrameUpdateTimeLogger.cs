/*
 * Writes one microsecond timestamp per call to a file, skipping the first 10 calls, then writing
 * secToLog × fps lines before closing.
 */
using UnityEngine;

public class FrameUpdateTimeLogger  {
	private const int _preambleFrameToSkip = 10;

	private FileWriter fileWriter;
	private int _currLinesWritten;
	private int _totalLinesToWrite;

	public FrameUpdateTimeLogger(string filepath, int secToLog, int fps) {
		fileWriter = new FileWriter ();
		fileWriter.Init (filepath);
		// For example, 5 s at 60 fps gives 300 lines, written on calls 11 to 310.
		_totalLinesToWrite = secToLog * fps;
	}

	public void LogCurrentTimeMicro() {
		_currLinesWritten++;
		if (_currLinesWritten <= _preambleFrameToSkip) { //skipping, do not write
			return;
		} else if (_currLinesWritten > _totalLinesToWrite + _preambleFrameToSkip) {
			fileWriter.Close ();
		} else {
			try {
				fileWriter.Write (DateTimeUtil.CurrentTimeMicros + string.Empty);
			} catch 
			{
			}
		}
	}

	public void CloseLog() {
		fileWriter.Close ();
	}
}
