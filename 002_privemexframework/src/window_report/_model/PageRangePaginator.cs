/*
 * Wraps another paginator so that printing sees only a chosen page range. The constructor turns
 * the one-based range into zero-based indices and clamps the end to the wrapped paginator's last
 * page. GetPage shifts each requested number by the start index, and size and source pass straight
 * through.
 */
using System;
using System.Windows;
using System.Windows.Documents;


namespace Privemex.Framework
{
    public class PageRangePaginator : DocumentPaginator
    {
        private IdeaPaginator _paginator;
        private int _startIndex;
        private int _endIndex;

        public PageRangePaginator(IdeaPaginator paginator, System.Windows.Controls.PageRange pageRange)
        {
            _startIndex = pageRange.PageFrom - 1;
            _endIndex = pageRange.PageTo - 1;
            _paginator = paginator;
            _endIndex = Math.Min(_endIndex, _paginator.PageCount - 1);
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get
            {
                // Both out-of-range cases report one page rather than zero. Example: range 3–5 on
                // a 4-page document gives start 2 and an end clamped to 3, so the count is 2 and
                // page 0 maps to wrapped page 2.
                if (_startIndex > (_paginator.PageCount - 1))
                    return 1;
                else if (_startIndex > _endIndex)
                    return 1;
                else
                    return Math.Max(_endIndex - _startIndex + 1, 1);
            }
        }

        public override Size PageSize
        {
            get { return _paginator.PageSize; }
            set { _paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return _paginator.Source; }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            return _paginator.GetPage(pageNumber + _startIndex);
        }
    }
}
