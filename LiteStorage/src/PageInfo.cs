/*
 * Holds one page of query results with its page index, page size and total matching rows, and
 * derives the page count from them. The PageSize setter keeps sizes within 0 to 1000 by throwing
 * PageSizeTooLargeExceptin, while both constructors store their size directly.
 */
namespace LiteStorage {
    using System;
    using System.Collections.Generic;

    public class PageInfo<PO> {
        private long _pageSize;

        public PageInfo() {
            PageIndex = 0;
            _pageSize = 50;
            DataTotal = 0;
            Data = new List<PO>();
        }

        /// <summary>
        /// Writes the backing field, so sizes above 1000 or below 0 are accepted here without the
        /// setter's exception.
        /// </summary>
        public PageInfo(long pageIndex, long pageSize) {
            PageIndex = pageIndex;
            _pageSize = pageSize;
            DataTotal = 0;
            Data = new List<PO>();
        }

        public long PageIndex { get; set; }

        public long PageSize {
            get { return _pageSize; }
            set {
                if (value > 1000 || value < 0) {
                    throw new PageSizeTooLargeExceptin();
                }
                else {
                    _pageSize = value;
                }
            }
        }

        /// <summary>
        /// Rounds up: 45 rows at 20 per page give 2 full pages plus a remainder of 5, so 3 pages. A
        /// size of 0 or less gives 0 instead of dividing.
        /// </summary>
        public long PageCout {
            get {
                long pageCount = 0;
                if (PageSize > 0) {
                    pageCount = DataTotal / PageSize;
                    if (DataTotal % PageSize != 0) {
                        pageCount++;
                    }
                }

                return pageCount;
            }
        }

        public long DataTotal { get; set; }

        public List<PO> Data { get; set; }
    }

    public class PageSizeTooLargeExceptin : Exception {
        private static string defaultMessage = "PageSize设定错误，PageSize只能是0~1000范围内数字";

        public PageSizeTooLargeExceptin()
            : base(defaultMessage) {
        }
    }
}
