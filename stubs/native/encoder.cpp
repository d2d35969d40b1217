// Stand-in for the vendor's native surveillance engine (libNSurveillance): model optimisation, the models
// cache path, the native module, and NGpuJpegEncoder (one stand-in GPU at index 0, encoding with libjpeg).
#include "surveillance.h"
#include <cmath>
#include <csetjmp>
#include <cstdio>
#include <jpeglib.h>

// Optimisation: progress once per selected modality; the GPU indices must include index 0.
static NObject * Optimize(NObject * sender, int modalities, int indices, void * hCallback)
{
	NCallbackObj * cb = NArgOrNull<NCallbackObj>(hCallback, NCallbackType());
	return NAsyncRun([&](NObject **) -> NResult
	{
		if (!(indices & 1)) NThrow(N_E_ARGUMENT, "GPU indices must include index 0, the only GPU");
		int steps[] = {MOD_FACES, MOD_VEHICLES_AND_HUMANS, MOD_LPR}, count = 0, done = 0;
		for (int m : steps) if (modalities & m) count++;
		for (int m : steps)
		{
			if (!(modalities & m)) continue;
			done++;
			if (!cb) continue;
			int r = ((NSurveillanceProgressProc)cb->fn)(sender, done, count, cb->param);
			if (r < 0) return r;
		}
		return N_OK;
	});
}

N_API NResult NSurveillanceOptimizeAllModelsWithProgressAsync(int modalities, int lowGpuMemoryMode, int indices, void * hCallback, void ** phAsyncOperation)
{
	N_BEGIN
	(void)lowGpuMemoryMode;
	*phAsyncOperation = Optimize(nullptr, modalities, indices, hCallback);
	N_END
}

N_API NResult NSurveillanceOptimizeModelsWithProgressAsync(void * hSurveillance, int modalities, void * hCallback, void ** phAsyncOperation)
{
	N_BEGIN
	NObject * s = NArg<NObject>(hSurveillance, NSurveillanceType());
	*phAsyncOperation = Optimize(s, modalities, (int)NGetProp(s, "GpuIndices").AsInt(), hCallback);
	N_END
}

// The models cache path: one process-wide string.
static std::mutex cachePathLock;
static std::string cachePath;

N_API NResult NSurveillanceGetModelsCachePathN(void ** phValue)
{
	N_BEGIN
	std::lock_guard<std::mutex> l(cachePathLock);
	NOutString(phValue, cachePath);
	N_END
}

N_API NResult NSurveillanceSetModelsCachePathN(void * hValue)
{
	N_BEGIN
	std::string v = NStringValue(hValue);
	std::lock_guard<std::mutex> l(cachePathLock);
	cachePath = v;
	N_END
}

// The stand-in's own module; its version matches NComponentInfo.Version.
N_API NResult NSurveillanceModuleOf(void ** phValue)
{
	N_BEGIN
	static NModuleObj * module = new NModuleObj("NSurveillance", 9, 0);
	NOutObject(phValue, module);
	N_END
}

// NGpuJpegEncoder.
enum { SCALE_NEAREST_NEIGHBOR = 1 };
N_DEFINE_TYPE(NScaleMethod, NObjectType())
N_DEFINE_TYPE(NGpuJpegEncoder, NObjectType(), {"CompressionQuality", NValue::Int(85)}, {"GpuIndex", NValue::Int(0)})

N_API NResult NGpuJpegEncoderCreate(int gpuIndex, void ** phValue)
{
	N_BEGIN
	if (gpuIndex != 0) NThrow(N_E_ARGUMENT, "GPU index " + std::to_string(gpuIndex) + " does not exist; the only GPU is 0");
	*phValue = new NObject(NGpuJpegEncoderType());
	N_END
}

struct JpegError { jpeg_error_mgr mgr; jmp_buf jump; };
static void JpegErrorExit(j_common_ptr c) { longjmp(((JpegError *)c->err)->jump, 1); }

static NObject * EncodeJpeg(NObject * encoder, int width, int height, const std::vector<uint8_t> & rgb)
{
	if (width <= 0 || height <= 0) NThrow(N_E_ARGUMENT, "Image size must be positive");
	int quality = (int)NGetProp(encoder, "CompressionQuality").AsInt();
	jpeg_compress_struct c;
	JpegError err;
	c.err = jpeg_std_error(&err.mgr);
	err.mgr.error_exit = JpegErrorExit;
	unsigned char * out = nullptr;
	unsigned long size = 0;
	if (setjmp(err.jump))
	{
		char message[JMSG_LENGTH_MAX];
		err.mgr.format_message((j_common_ptr)&c, message);
		jpeg_destroy_compress(&c);
		free(out);
		NThrow(N_E_FAILED, std::string("JPEG encoding failed: ") + message);
	}
	jpeg_create_compress(&c);
	jpeg_mem_dest(&c, &out, &size);
	c.image_width = width;
	c.image_height = height;
	c.input_components = 3;
	c.in_color_space = JCS_RGB;
	jpeg_set_defaults(&c);
	jpeg_set_quality(&c, quality, TRUE);
	jpeg_start_compress(&c, TRUE);
	while (c.next_scanline < c.image_height)
	{
		JSAMPROW row = (JSAMPROW)&rgb[(size_t)c.next_scanline * width * 3];
		jpeg_write_scanlines(&c, &row, 1);
	}
	jpeg_finish_compress(&c);
	jpeg_destroy_compress(&c);
	std::vector<uint8_t> data(out, out + size);
	free(out);
	return new NBufferObj(std::move(data));
}

N_API NResult NGpuJpegEncoderEncode(void * hEncoder, void * hImage, void ** phValue)
{
	N_BEGIN
	NObject * e = NArg<NObject>(hEncoder, NGpuJpegEncoderType());
	NImageObj * img = NArg<NImageObj>(hImage, NImageType());
	*phValue = EncodeJpeg(e, img->width, img->height, img->rgb);
	N_END
}

N_API NResult NGpuJpegEncoderScaleAndEncode(void * hEncoder, void * hImage, unsigned int outputWidth, unsigned int outputHeight, int scaleMethod, void ** phValue)
{
	N_BEGIN
	NObject * e = NArg<NObject>(hEncoder, NGpuJpegEncoderType());
	NImageObj * img = NArg<NImageObj>(hImage, NImageType());
	int w = img->width, h = img->height, ow = (int)outputWidth, oh = (int)outputHeight;
	if (ow <= 0 || oh <= 0) NThrow(N_E_ARGUMENT, "Output size must be positive");
	std::vector<uint8_t> px((size_t)ow * oh * 3);
	auto at = [&](int x, int y, int ch) { return (float)img->rgb[((size_t)y * w + x) * 3 + ch]; };
	for (int y = 0; y < oh; y++)
		for (int x = 0; x < ow; x++)
		{
			uint8_t * d = &px[((size_t)y * ow + x) * 3];
			if (scaleMethod == SCALE_NEAREST_NEIGHBOR)
			{
				int sx = (int)((int64_t)x * w / ow), sy = (int)((int64_t)y * h / oh);
				for (int ch = 0; ch < 3; ch++) d[ch] = (uint8_t)at(sx, sy, ch);
				continue;
			}
			float fx = std::min(std::max((x + 0.5f) * w / ow - 0.5f, 0.0f), (float)(w - 1));
			float fy = std::min(std::max((y + 0.5f) * h / oh - 0.5f, 0.0f), (float)(h - 1));
			int x0 = (int)fx, y0 = (int)fy, x1 = std::min(x0 + 1, w - 1), y1 = std::min(y0 + 1, h - 1);
			float ax = fx - x0, ay = fy - y0;
			for (int ch = 0; ch < 3; ch++)
			{
				float top = at(x0, y0, ch) * (1 - ax) + at(x1, y0, ch) * ax;
				float bottom = at(x0, y1, ch) * (1 - ax) + at(x1, y1, ch) * ax;
				d[ch] = (uint8_t)std::lround(top * (1 - ay) + bottom * ay);
			}
		}
	*phValue = EncodeJpeg(e, ow, oh, px);
	N_END
}
