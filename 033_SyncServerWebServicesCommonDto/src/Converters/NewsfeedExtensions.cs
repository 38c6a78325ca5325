/*
 * Maps the newsfeed filter-category and sort-order entity enums to their DTO counterparts one
 * value at a time, keeping null as null so that an absent option stays absent.
 */
namespace Sync.Server.WebServices.Common.Dto.Converters
{
    using System;

    using Sync.Common.Entities.Newsfeed;
    using Sync.Server.WebServices.Common.Dto.Newsfeed;

    public static class NewsfeedExtensions
    {
        /// <summary>
        /// A null input returns null instead of throwing. Each of the seven categories maps to the
        /// DTO value of the same name, and any other value throws ArgumentOutOfRangeException with
        /// no parameter name.
        /// </summary>
        public static NewsfeedFilterByCategoryDto? ToDto(this NewsfeedFilterByCategory? filterByCategory)
        {
            if (filterByCategory == null)
            {
                return null;
            }

            switch (filterByCategory.Value)
            {
                case NewsfeedFilterByCategory.Add:
                    return NewsfeedFilterByCategoryDto.Add;
                case NewsfeedFilterByCategory.Update:
                    return NewsfeedFilterByCategoryDto.Update;
                case NewsfeedFilterByCategory.Share:
                    return NewsfeedFilterByCategoryDto.Share;
                case NewsfeedFilterByCategory.Delete:
                    return NewsfeedFilterByCategoryDto.Delete;
                case NewsfeedFilterByCategory.Restore:
                    return NewsfeedFilterByCategoryDto.Restore;
                case NewsfeedFilterByCategory.Lock:
                    return NewsfeedFilterByCategoryDto.Lock;
                case NewsfeedFilterByCategory.Comment:
                    return NewsfeedFilterByCategoryDto.Comment;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Follows the same pattern for sort order: null stays null, Date, Category and Path map by
        /// name, and anything else throws.
        /// </summary>
        public static NewsfeedSortByDto? ToDto(this NewsfeedSortBy? sortBy)
        {
            if (sortBy == null)
            {
                return null;
            }

            switch (sortBy.Value)
            {
                case NewsfeedSortBy.Date:
                    return NewsfeedSortByDto.Date;
                case NewsfeedSortBy.Category:
                    return NewsfeedSortByDto.Category;
                case NewsfeedSortBy.Path:
                    return NewsfeedSortByDto.Path;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
