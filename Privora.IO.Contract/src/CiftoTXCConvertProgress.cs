/*
 * Reports conversion progress through a BackgroundWorker. Setting either the stage or the
 * remaining count calls ReportProgress, passing the remaining count as the percentage and this
 * object as user state, so handlers read both values from it.
 */
using System.ComponentModel;

namespace Privora.IO.Contract {
    public class CiftoTXCConvertProgress
    {
        private readonly BackgroundWorker _backgroundWorker;
        private CiftoTXCConvertStage _stage;
        private int _remainEntityNum;
        public CiftoTXCConvertProgress(BackgroundWorker backgroundWorker)
        {
            _backgroundWorker = backgroundWorker ?? new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true, so it is switched on for
            // supplied workers too.
            _backgroundWorker.WorkerReportsProgress = true;
        }

        public CiftoTXCConvertStage Stage
        {
            get => _stage; 
            set
            {
                _stage = value;
                _backgroundWorker.ReportProgress(_remainEntityNum, this);
            }
        }
        public int RemainEntityNum
        {
            get => _remainEntityNum; 
            set
            {
                _remainEntityNum = value;
                _backgroundWorker.ReportProgress(_remainEntityNum, this);
            }
        }
    }
}
