namespace CalsaBex.Application.Services;
