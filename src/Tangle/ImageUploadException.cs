/*
 * Exception tagged with an ImageUploadExceptionType, which handlers can read to tell upload
 * failures apart.
 */
using System;

namespace Tangle
{
    public class ImageUploadException : Exception
    {
        public readonly ImageUploadExceptionType ExceptionType;
        
        public ImageUploadException(ImageUploadExceptionType exceptionType, string message) : base(message)
        {
            ExceptionType = exceptionType;
        }
    }
}
