/*
 * Holds a byte buffer sized width times height and can copy itself into another instance.
 */
using System;
using System.Collections.Generic;

namespace ContentsManagementApp.Model
{
    public class ImageData
    {
        public byte[] image;
        public int width;
        public int height;

        public ImageData()
        {
        }

        public ImageData(int _width, int _height)
        {
            width = _width;
            height = _height;
            // One byte per cell, so a 4 by 3 image gets a 12-byte array.
            image = new byte[width * height];
        }

        public void Copy(ref ImageData _targetData)
        {
            _targetData.width = width;
            _targetData.height = height;
            _targetData.image = new byte[width * height];
            // The target gets its own new array, so later writes to either buffer do not affect
            // the other.
            this.image.CopyTo(_targetData.image, 0);
        }
    }
}
