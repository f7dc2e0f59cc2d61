/*
 * Serializable data classes describe a floor plan, its images and each image's file duplicates.
 * ImageEntity can also hold new image bytes in memory. SetNewImage asks TextureManager to destroy
 * the texture named by the current UUID and then stores the bytes. GetNewImage returns those bytes
 * until ClearTempImage drops them. The Clone methods start from MemberwiseClone and then replace
 * selected fields.
 */
using RestIntegration.MyExtensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RestIntegration
{
	[Serializable]
	public class FloorPlan
	{
		public string id { get; set; }
		public string displayName { get; set; }
		public DateTime uploadTime { get; set; }
		public float widthSpacing { get; set; }
		public float heightSpacing { get; set; }
		public string floorId { get; set; }
		public ImageEntity image { get; set; }
		public List<ImageEntity> otherImages { get; set; }
	}

	[Serializable]
	public class FileDupe
	{
		private string imageUUID;
		private string imageURL;
		private string imagePurpose;

		public string ImageUUID
		{
			get { return imageUUID; }
			set { imageUUID = value; }
		}

		public string ImageURL
		{
			get { return imageURL; }
			set { imageURL = value; }
		}

		public string ImagePurpose
		{
			get { return imagePurpose; }
			set { imagePurpose = value; }
		}

		public FileDupe Clone()
		{
			// The string fields are then replaced with their Copy results, and null stays null
			// through the null-conditional operator.
			FileDupe clone = (FileDupe)this.MemberwiseClone();
			clone.imageUUID = imageUUID?.Copy();
			clone.imageURL = imageURL?.Copy();
			clone.imagePurpose = imagePurpose?.Copy();

			return clone;
		}
	}

	[Serializable]
	public class ImageEntity
	{
		private string imageUUID;
		private string imageURL;
		private string imagePurpose;
		private byte[] tempImageData;

		public bool HasNewCachedImage
		{
			// An empty array counts as no new image, the same as null.
			get { return tempImageData != null && tempImageData.Length > 0; }
		}

		public List<FileDupe> fileDupes;

		public ImageEntity Clone()
		{
			// tempImageData is not reassigned, so the clone shares the original's staged byte
			// array.
			var clone = (ImageEntity)this.MemberwiseClone();
			clone.imageUUID = imageUUID?.Copy();
			clone.imageURL = imageURL?.Copy();
			clone.imagePurpose = imagePurpose?.Copy();

			// A null list stays null, and null entries stay null in the new list.
			clone.fileDupes = fileDupes?.ConvertAll<FileDupe>(other => other?.Clone());

			return clone;
		}

		public string ImageUUID
		{
			get { return imageUUID; }
			set { imageUUID = value; }
		}

		public string ImageURL
		{
			get { return imageURL; }
			set { imageURL = value; }
		}

		public string ImagePurpose
		{
			get { return imagePurpose; }
			set { imagePurpose = value; }
		}

		public Task<bool> SetNewImage(byte[] imageData, string purpose = null)
		{
			// The UUID itself is left unchanged here.
			if (!string.IsNullOrEmpty(ImageUUID))
			{
				TextureManager.DestroyTextureByName(ImageUUID, true);
			}
			ImagePurpose = purpose;
			tempImageData = imageData;
			// Always completes synchronously with true.
			return Task.FromResult(true);
		}

		public byte[] GetNewImage()
		{
			return tempImageData;
		}

		public void ClearTempImage()
		{
			tempImageData = null;
		}
	}
}
