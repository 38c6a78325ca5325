using System;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Application.Entities
{
    /// <summary>
    /// The progress of a file transfer (can be upload or download) by its size, file count, speed and type
    /// </summary>
    public class FileTransferProgress
    {
        /// <summary>
        /// The minimal transfer speed in the calculations of the remaining transfer time
        /// </summary>
        private const int MinimalSpeed = 5;

        /// <summary>
        /// The time we wait on every transferred file
        /// </summary>
        private static readonly TimeSpan SingleFileTransferOverhead = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// The coefficient in speed reduction when calculating the remaining transfer time
        /// </summary>
        private const double SpeedReductionCoefficient = 0.8;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferProgress" /> class with the transfer type only.
        /// </summary>
        /// <param name="transferType"><see cref="FileTransferType" /></param>
        public FileTransferProgress(FileTransferType transferType)
        {
            TransferType = transferType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferProgress" /> class.
        /// </summary>
        /// <param name="remainingBytes">The number of the bytes needed to be transferred</param>
        /// <param name="remainingFiles">The file count to be transferred</param>
        /// <param name="speed">Transfer speed - values below the minimal speed are raised to it</param>
        /// <param name="transferType">Transfer type</param>
        /// <param name="transferOverhead">Additional time, needed for processing a single file. Used during the <see cref="RemainingTime"/> calculation.</param>
        public FileTransferProgress(long remainingBytes, long remainingFiles, int speed, FileTransferType transferType, TimeSpan transferOverhead)
            : this(transferType)
        {
            Guard.Requires(remainingBytes >= 0, "remainingBytes");
            Guard.Requires(remainingFiles >= 0, "remainingFiles");
            Guard.Requires(speed >= 0, "speed");
            Guard.Requires(transferOverhead >= TimeSpan.Zero, "transferOverhead", "transferOverhead >= TimeSpan.Zero");

            TransferOverhead = transferOverhead;
            RemainingBytes = remainingBytes;
            RemainingFiles = remainingFiles;
            Speed = speed > MinimalSpeed ? speed : MinimalSpeed;
        }

        /// <summary>
        /// Gets the number of the needed to be transferred bytes
        /// </summary>
        public long RemainingBytes { get; private set; }

        /// <summary>
        /// Gets the number of the needed to be transferred files
        /// </summary>
        public long RemainingFiles { get; private set; }

        /// <summary>
        /// Gets the transfer speed
        /// </summary>
        public int Speed { get; private set; }

        /// <summary>
        /// Gets the all file transfer time overhead
        /// </summary>
        public TimeSpan TransferOverhead { get; private set; }

        /// <summary>
        /// Gets the speed reduced by the speed reduction coefficient and rounded down to its two leading digits
        /// </summary>
        public int RoundedSpeed
        {
            get
            {
                var currentSpeedDigitsCount = (int)Math.Floor(Math.Log10(Speed) + 1);

                if (currentSpeedDigitsCount > 2)
                {
                    var roundDecreaseTimes = Math.Pow(10, currentSpeedDigitsCount - 2);
                    return (int)(Math.Floor(SpeedReductionCoefficient * Speed / roundDecreaseTimes) * roundDecreaseTimes);
                }

                return (int)(SpeedReductionCoefficient * Speed);
            }
        }

        /// <summary>
        /// Gets the transfer type, e.g. Download or Upload
        /// </summary>
        public FileTransferType TransferType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we need to do some file transfer
        /// </summary>
        public bool IsTransferNeeded
        {
            get
            {
                return RemainingFiles > 0;
            }
        }

        /// <summary>
        /// Gets the remaining transfer time
        /// </summary>
        public TimeSpan? RemainingTime
        {
            get
            {
                var replyTimeSpan = TimeSpan.Zero;

                if (Speed > 0)
                {
                    var dataTransferTime = RemainingBytes / (float)RoundedSpeed;

                    // The time needed to transfer a zero sized file is 400 milliseconds per file.
                    // Because of the large diversity of the file sizes in a typical syncing
                    // process we must evaluate the zero size file transfer time so that we avoid
                    // random time estimation spikes (e.g. 2:50 minutes -> 4:30 sec -> 26 min -> ...)
                    var zeroSizeFileTransferTime = RemainingFiles * SingleFileTransferOverhead.TotalSeconds;

                    if (dataTransferTime <= TimeSpan.MaxValue.TotalSeconds 
                        && zeroSizeFileTransferTime <= TimeSpan.MaxValue.TotalSeconds 
                        && (dataTransferTime + zeroSizeFileTransferTime) <= TimeSpan.MaxValue.TotalSeconds)
                    {
                        replyTimeSpan = TimeSpan.FromSeconds(dataTransferTime) + TimeSpan.FromSeconds(zeroSizeFileTransferTime);
                    }
                    else
                    {
                        replyTimeSpan = TimeSpan.MaxValue;
                    }
                }
                
                if (TransferOverhead > TimeSpan.Zero && ((replyTimeSpan.TotalSeconds + TransferOverhead.MultiplyBy(RemainingFiles).TotalSeconds) <= TimeSpan.MaxValue.TotalSeconds))
                {
                    replyTimeSpan += TransferOverhead.MultiplyBy(RemainingFiles);
                }

                return replyTimeSpan > TimeSpan.Zero ? (TimeSpan?)replyTimeSpan : null;
            }
        }

        /// <summary>
        /// Debug output.
        /// </summary>
        /// <returns>
        /// Human readable string
        /// </returns>
        public override string ToString()
        {
            return string.Format("RemainingBytes: {0}, RemainingFiles: {1}, Speed: {2}, TransferType: {3}, IsTransferNeeded: {4}, RemainingTime: {5}", this.RemainingBytes, this.RemainingFiles, this.Speed, this.TransferType, this.IsTransferNeeded, this.RemainingTime);
        }
    }
}
