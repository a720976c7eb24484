Shader "Custom/ZombieGlowShader" {}
